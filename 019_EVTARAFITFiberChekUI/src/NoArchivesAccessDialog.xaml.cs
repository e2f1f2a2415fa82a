/*
 * Asks the user to choose between the old and new path, shown in text blocks, and reports the
 * choice through ShouldChooseNewPath and DialogResult. If NewPathHasAccess is set to false, the
 * dialog forces the first option and disables the second.
 */
using System.Windows;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for NoArchivesAccessDialog.xaml
    /// </summary>
    public partial class NoArchivesAccessDialog : Window
    {
        /// <summary>
        /// Starts true. Only setting it to false changes the UI, and setting it back to true does
        /// not re-enable the controls.
        /// </summary>
        private bool _newPathHasAccess = true;

        public NoArchivesAccessDialog()
        {
            InitializeComponent();
        }

        public bool ShouldChooseNewPath
        {
            get
            {
                // IsChecked is bool?, so an indeterminate null counts as false.
                return _radBtn1.IsChecked == true;
            }
        }

        public string OldPath
        {
            get { return _oldPathTxtBlk.Text; }
            set { _oldPathTxtBlk.Text = value; }
        }

        public string NewPath
        {
            get { return _newPathTxtBlk.Text; }
            set { _newPathTxtBlk.Text = value; }
        }

        public bool NewPathHasAccess
        {
            get { return _newPathHasAccess; }
            set
            {
                _newPathHasAccess = value;

                if (!value)
                {
                    _radBtn1.IsChecked = true;
                    _radBtn2.IsEnabled = false;
                    _radBtn2TxtBlk.IsEnabled = false;
                    _newPathTxtBlk.IsEnabled = false;
                }
            }
        }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult can be set only on a window shown with ShowDialog; otherwise WPF throws
            // InvalidOperationException.
            this.DialogResult = true;
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }
    }
}
