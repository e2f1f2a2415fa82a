/*
 * Modal dialog for starting a job from a job definition. It collects the job name, operator email
 * and chosen definition, which callers read through the properties after ShowDialog. The job name
 * follows the selected definition's name until the user types in the name box. OK, and
 * double-clicking a definition, refuse to close while the email is blank in the Dralevo edition.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.FiberChek.Application.Jobs;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek;

namespace EVTARA.FIT.FiberChek.UI.Inspection
{
    /// <summary>
    /// Interaction logic for StartJobFromDefinitionDialog.xaml
    /// </summary>
    public partial class StartJobFromDefinitionDialog : CustomWindow
    {
        /// <summary>
        /// Set by any key press in the name box, even one that changes nothing, and never reset, so
        /// later selections stop overwriting the name.
        /// </summary>
        private bool _userEditedJobName;

        public StartJobFromDefinitionDialog()
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            _jobNameTxtBx.KeyDown += jobNameTxtBx_KeyDown;
            _jobDefListBox.SelectionChanged += jobDefListBox_SelectionChanged;
        }

        public string OperatorEmail
        {
            get { return _email.Text; }
            set { _email.Text = value; }
        }
        
        public string JobName
        {
            get { return _jobNameTxtBx.Text; }
            set { _jobNameTxtBx.Text = value; }
        }

        public IEnumerable<IJobDefinition> AvailableJobDefinitions
        {
            get { return _jobDefListBox.ItemsSource as IEnumerable<IJobDefinition>; }
            set { _jobDefListBox.ItemsSource = value; }
        }

        public IJobDefinition SelectedJobDefinition
        {
            get { return _jobDefListBox.SelectedItem as IJobDefinition; }
            set { _jobDefListBox.SelectedItem = value; }
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only the Dralevo edition requires an email; a whitespace-only email shows a warning
            // and keeps the dialog open.
            if (FCProEnvironment.IsDralevoEdition
                && string.IsNullOrWhiteSpace(_email.Text))
            {
                ((IMessageBoxService)System.Windows.Application.Current).Show("Enter a valid email address".Localize(), MessageBoxResponse.OK, MessageBoxType.Warning);
                return;
            }
            DialogResult = true;
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Double-clicking a definition accepts the dialog with the same email check done by OK.
        /// </summary>
        private void listBoxItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            okayBtn_Click(sender, e);
        }

        private void jobNameTxtBx_KeyDown(object sender, KeyEventArgs e)
        {
            _userEditedJobName = true;
        }

        private void jobDefListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // For example, selecting definition "A" and then "B" sets the name to "A" and then
            // "B", but once the user types in the name box the name is left unchanged.
            if (!_userEditedJobName && SelectedJobDefinition != null)
            {
                JobName = SelectedJobDefinition.Name;
            }
        }
    }
}
