/*
 * Collects the job name, fiber name base, fiber number and operator email needed to start a job,
 * and previews the resulting test label. Edits to the job name, the fiber number or the prepend
 * checkbox, and any change raised by the label model, all call UpdateLabel. UpdateLabel pushes the
 * job name into the model and asks the model for the first label. Return and Escape are queued
 * onto the dispatcher as OK and Cancel, and OK checks the email before closing with a true
 * DialogResult.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Workflow;
using Key = System.Windows.Input.Key;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    public partial class StartJobDialog
    {
        /// <summary>
        /// Also serves as the DataContext. UpdateLabel writes its JobName, and the model formats
        /// the preview label.
        /// </summary>
        private DefaultTestLabelProvider _model; // the model for testlabel generation

        public StartJobDialog(DefaultTestLabelProvider labelProvider)
        {
            InitializeComponent();

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Loaded += this_Loaded;
            PreviewKeyDown += this_PreviewKeyDown;

            _model = labelProvider;
            DataContext = labelProvider;
            _model.PropertyChanged += model_PropertyChanged;

            // The width comes from the StartJobDialog_Width resource, or 350 without it,
            // multiplied by GlobalUIScaling, or 1.0 without it. Example: a width of 400 with a
            // scaling of 1.5 gives 600.
            double width = 350;
            double gscale = 1.0;
            var obj = TryFindResource("GlobalUIScaling");
            if (obj is double)
                gscale = (double)obj;
            var resource = TryFindResource("StartJobDialog_Width");
            if (resource is double)
                width = (double)resource;
            Width = width * gscale;
        }

        /// <summary>
        /// Any change reported by the model refreshes the preview label, so it stays in step with
        /// the bound fields.
        /// </summary>
        private void model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateLabel();
        }

        #region Properties
        /// <summary>
        /// The setter lets the caller prefill the email box before the dialog is shown.
        /// </summary>
        public string OperatorEmail
        {
            get { return _email.Text; }
            set { _email.Text = value; }
        }

        public string JobName
        {
            get { return _jobName.Text; }
        }

        public string FiberNameBase
        {
            get { return _fiberName.Text; }
        }

        public int FiberNumber
        {
            get { return (int)_fiberNumber.Value; }
        }
        #endregion

        #region Event Handler
        [SuppressMessage("Microsoft.Usage", "CA2207:InitializeValueTypeStaticFieldsInline"), SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly"), SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2")]
        private void this_Loaded(object sender, RoutedEventArgs e)
        {
            // This will focus the TextBox after the dialog has loaded
            // otherwise the focus doesn't occur
            Dispatcher.BeginInvoke((Action)
                                   delegate
                                   {
                                       // Focus is deferred to Background priority so that it runs
                                       // after layout has finished. A direct Focus call in Loaded
                                       // does not take effect.
                                       _jobName.Focus();
                                   }, DispatcherPriority.Background,
                                   null);
        }

        private void this_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking the key handled stops the focused control from also acting on Return.
                // Queuing OnOkay lets the key event finish before the window closes.
                e.Handled = true;
                var dispatcher = Dispatcher;
                if (dispatcher != null)
                    dispatcher.BeginInvoke((Action)delegate
                    {
                        OnOkay();
                    }, DispatcherPriority.Normal, null);
            }
            else if (e.Key == Key.Escape)
            {
                // Escape is handled the same way as Return, but it leads to a false DialogResult.
                e.Handled = true;
                var dispatcher = Dispatcher;
                if (dispatcher != null)
                    dispatcher.BeginInvoke((Action)delegate
                    {
                        OnCancel();
                    }, DispatcherPriority.Normal, null);
            }
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            OnOkay();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            OnCancel();
        }
        #endregion

        #region Methods
        private void OnOkay()
        {
            // Only the Dralevo edition requires an email. An empty or whitespace-only entry shows
            // an error and leaves the dialog open for correction.
            if (FCProEnvironment.IsDralevoEdition && string.IsNullOrWhiteSpace(_email.Text))
            {
                ((IMessageBoxService)System.Windows.Application.Current).Show("Enter a valid email address".Localize(), MessageBoxResponse.Ok, MessageBoxType.ErrorMessage);
                return;
            }
            // Setting DialogResult to true is what a ShowDialog caller sees as acceptance. The
            // properties above are read after that.
            DialogResult = true;
            Close();
        }

        private void OnCancel()
        {
            DialogResult = false;
            Close();
        }
        #endregion

        private void jobName_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateLabel();
        }

        private void fiberNumber_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdateLabel();
        }

        private void prependJobNameChkBx_Checked(object sender, RoutedEventArgs e)
        {
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            // IsChecked is a nullable bool, so only an explicit true prepends the job name. False
            // or an indeterminate state clears the model's JobName.
            if (prependJobNameChkBx.IsChecked == true)
            {
                _model.JobName = _jobName.Text;
            }
            else
            {
                _model.JobName = null;
            }

            // Index 0 previews the label for the first test, using the model's current job name
            // and other settings.
            _labelTxtBlk.Text = _model.GetTestLabel(0);
        }

    }
}
