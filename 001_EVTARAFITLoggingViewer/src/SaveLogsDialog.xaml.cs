/*
 * Collects save options and, on OK, asks for a target path with a file dialog. DialogResult
 * becomes true, and FilePath is set, only when a path was chosen.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace EVTARA.FIT.Logging.Viewer
{
    public partial class SaveLogsDialog : Window
    {
        public SaveLogsDialog()
        {
            InitializeComponent();
        }

        public string FilePath { get; private set; }
        /// <summary>
        /// Casts the selected combo index straight to SaveLogsFormat, so the item order must match
        /// the enum values.
        /// </summary>
        public SaveLogsFormat Format { get { return (SaveLogsFormat)_formatCmbBx.SelectedIndex; } }
        public bool UseViewFilter { get { return _viewFilterChkBx.IsChecked == true; } }
        public bool IncludeBookmarks { get { return _bookmarksChkBx.IsChecked == true; } }

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDlg = new SaveFileDialog();
            saveFileDlg.Filter = "Binary LOG Files (*.fclog)|*.fclog|Text Files (*.txt)|*.txt";
            // FilterIndex is 1-based, so combo index 0 preselects the .fclog filter and index 1
            // the .txt filter.
            saveFileDlg.FilterIndex = _formatCmbBx.SelectedIndex + 1;
            if (saveFileDlg.ShowDialog() == true)
            {
                FilePath = saveFileDlg.FileName;
                this.DialogResult = true;
            }
            this.Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
