/*
 * A modal dialog that edits a PON threshold set bound as its DataContext. When the model allows
 * wavelength changes, Show adds the set's current wavelengths to the combo box as a braced list,
 * selects that entry, and only then subscribes to selection changes. Choosing an entry later
 * passes a wavelength list to ChangeWavelengths: three fixed presets by index, or numbers parsed
 * from the entry text. OK enables name validation and then either focuses the first control in
 * error or accepts the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.ENI
{
    /// <summary>
    /// Interaction logic for PONThresholdSetEditorDialog.xaml
    /// </summary>
    public partial class PONThresholdSetEditorDialog : CustomWindow, IPONThresholdSetEditorView
    {
        public PONThresholdSetEditorDialog()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// This overload does not chain to the parameterless one, so it calls InitializeComponent
        /// itself before setting the owner.
        /// </summary>
        [Microsoft.Practices.Unity.InjectionConstructor]
        public PONThresholdSetEditorDialog(ShellWindow owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        public IPONThresholdSetEditModel Model
        {
            // A direct cast, so reading Model throws if the DataContext is set to another non-null
            // type.
            get { return (IPONThresholdSetEditModel)DataContext; }
            set { DataContext = value; }
        }

        public bool Show(IPONThresholdSetEditModel editModel)
        {
            Model = editModel;
            if(Model.CanChangeWavelengths)
            {
                // The doubled braces produce literal braces. For example, thresholds at 1490 and
                // 1310 give "{1310, 1490}".
                var wavelengthStr = 
                    string.Format("{{{0}}}",
                        string.Join<int>(", ", 
                            Model.Thresholds.Select(t => t.Wavelength).OrderBy(i => i)));
                // An identical existing entry is selected again rather than added a second time.
                if (!_wavelengthsCmbBx.Items.Contains(wavelengthStr))
                {
                    _wavelengthsCmbBx.Items.Add(wavelengthStr);
                }
                _wavelengthsCmbBx.SelectedItem = wavelengthStr;
                // The handler is subscribed only after the initial selection, so opening the
                // dialog does not call ChangeWavelengths.
                _wavelengthsCmbBx.SelectionChanged += wavelengthsCmbBx_SelectionChanged;
            }
            return ShowDialog() == true;
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Model != null && !Model.ShouldValidateHasName)
            {
                Model.ShouldValidateHasName = true;
                nameTextBox.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
            // The name box takes priority; otherwise the first erroring control among the table's
            // visual children is chosen.
            var elementInError = FindElementInError();
            if (elementInError != null)
            {
                Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        elementInError.Focus();
                    }), System.Windows.Threading.DispatcherPriority.Background);
            }
            else
            {
                DialogResult = true;
                Close();
            }
        }

        private UIElement FindElementInError()
        {
            if (Validation.GetHasError(nameTextBox))
            {
                return nameTextBox;
            }
            return _table.VisualChildren().
                OfType<Control>().
                FirstOrDefault(c => Validation.GetHasError(c));
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        void wavelengthsCmbBx_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(Model != null)
            {
                // Indexes 0 to 2 are hard-wired to preset wavelength lists. Any later index is
                // treated as a braced list entry such as the one Show adds.
                var index = ((ComboBox) sender).SelectedIndex;
                switch (index)
                {
                    case 0:
                        Model.ChangeWavelengths(new[] { 1310, 1490 });
                        break;
                    case 1:
                        Model.ChangeWavelengths(new[] { 1310, 1490, 1550 });
                        break;
                    case 2:
                        Model.ChangeWavelengths(new[] { 1270, 1310, 1490, 1550, 1578 });
                        break;
                    default:
                        var wavelengthStr = ((ComboBox) sender).SelectedItem as string;
                        // The length check keeps Substring's length non-negative. "{}" becomes an
                        // empty string whose single empty token fails to parse, so an empty list
                        // is passed on.
                        if(wavelengthStr != null && wavelengthStr.Length > 1)
                        {
                            // This drops the first and last characters, assumed to be the braces.
                            // "{1310, 1490}" becomes "1310, 1490".
                            wavelengthStr = wavelengthStr.Substring(1, wavelengthStr.Length - 2);
                            var wavelengthTokens = wavelengthStr.Split(new char[] {','});
                            var values = new List<int>();
                            foreach (var wavelengthToken in wavelengthTokens)
                            {
                                int value;
                                // Tokens that are not integers are skipped silently, so only the
                                // valid numbers reach the model.
                                if (int.TryParse(wavelengthToken.Trim(), out value))
                                {
                                    values.Add(value);
                                }
                            }
                            Model.ChangeWavelengths(values);
                        }
                        break;
                }
            }
        }
    }
}
