/*
 * A modal dialog that edits an OPM wavelength table model bound as its DataContext. It labels four
 * table columns, including a visibility column, with localized headers. Show sets the model,
 * blocks in ShowDialog and reports whether OK closed the dialog. The OK handler turns on name
 * validation lazily, so an untouched name field shows no error until OK is pressed. It closes only
 * when neither the name box nor the table editor reports errors.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.ENI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EVTARA.FIT.FiberChek.UI.ENI
{
    /// <summary>
    /// Interaction logic for OPMWavelengthTableEditorDialog.xaml
    /// </summary>
    public partial class OPMWavelengthTableEditorDialog : CustomWindow, IOPMWavelengthTableEditorView
    {
        public OPMWavelengthTableEditorDialog()
        {
            InitializeComponent();
            tableEditor.WavelengthColumnHeader = "Wavelength".Localize() + " (nm)";
            tableEditor.ReferenceColumnHeader = "Reference".Localize() + " (dBm)";
            tableEditor.LimitColumnHeader = "Limit".Localize() + " (dBm)";
            tableEditor.VisibilityColumnHeader = "Show".Localize();
            // The resize work is hooked to Loaded because it has to happen after the window's
            // first content-based sizing.
            Loaded += this_Loaded;
        }

        /// <summary>
        /// Unity uses this overload and passes the shell window as owner, so the dialog stays on
        /// top of it.
        /// </summary>
        [Microsoft.Practices.Unity.InjectionConstructor]
        public OPMWavelengthTableEditorDialog(ShellWindow window)
            : this()
        {
            Owner = window;
        }

        public IOPMWavelengthTableEditModel Model
        {
            get { return DataContext as IOPMWavelengthTableEditModel; }
            set { DataContext = value; }
        }

        /// <summary>
        /// Queued at Background priority so it runs after the pending layout has sized the window
        /// to its content. Switching to manual sizing and lifting MaxHeight then lets the user
        /// resize freely, beyond the initial size.
        /// </summary>
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(
                () =>
                {
                    SizeToContent = System.Windows.SizeToContent.Manual;
                    MaxHeight = int.MaxValue;
                }), DispatcherPriority.Background);
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // The first OK press enables the name rule and pushes the current text to the source,
            // which runs that rule. Focus is deferred so that it happens after the click finishes.
            if(Model != null && !Model.ShouldValidateHasName)
            {
                Model.ShouldValidateHasName = true;
                nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                if (Validation.GetHasError(nameTextBox))
                {
                    Dispatcher.BeginInvoke(new Action(
                        () =>
                        {
                            nameTextBox.Focus();
                        }), DispatcherPriority.Background);
                }
            }

            // Name is always validated; but the table can only have errors when it's editing is completed.
            if (!Validation.GetHasError(nameTextBox) && !tableEditor.HasValidationErrors)
            {
                DialogResult = true;
                Close();
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Returns false both for Cancel and when the window is closed without a result, since
        /// ShowDialog then yields false or null.
        /// </summary>
        public bool Show(IOPMWavelengthTableEditModel editModel)
        {
            Model = editModel;
            return ShowDialog() == true;
        }
    }
}
