/*
 * Asks the user how to handle a file name that already exists: replace, skip, rename or cancel
 * all, with an option to apply the choice to the further conflicts. The texts come from virtual
 * properties that subclasses can override. Setting FileName, FileNameRenamed and
 * RemainingConflictCount formats those texts into the controls. The OK button maps the selected
 * radio item to Resolution and closes the window, and closing is refused while nothing is
 * selected.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// Interaction logic for NameConflictDialog.xaml
    /// </summary>
    public partial class NameConflictDialog : CustomWindow
    {
        public NameConflictDialog()
        {
            InitializeComponent();

            // Stays hidden until RemainingConflictCount is set above zero.
            _repeatResolutionChkBx.Visibility = Visibility.Collapsed;

            // The format templates are assigned here with their placeholders unfilled; setting the
            // matching properties fills them. Because the properties are virtual, a subclass
            // override takes effect even in this constructor.
            _msgTxtBx.Text = MainMessage;
            _replaceRadBtn.Content = ReplaceText;
            _skipRadBtn.Content = SkipText;
            _renameTxtBx.Text = RenameText;
            _cancelRadBtn.Content = CancelAllText;
            _repeatResolutionChkBx.Content = RepeatResolutionText;

            FTreeProps.SetNodeName(this, GetType().Name);
            FTreeProps.SetIsRootNode(this, true);
        }

        #region public properties

        public virtual string MainMessage
        {
            get { return "The file named \"{0}\" already exists. What do you want to do?"; }
        }

        public virtual string ReplaceText
        {
            get { return "Replace the existing file."; }
        }

        public virtual string SkipText
        {
            get { return "Skip."; }
        }

        public virtual string RenameText
        {
            get { return "Rename the file to \"{0}\"."; }
        }

        public virtual string CancelAllText
        {
            get { return "Cancel all."; }
        }

        public virtual string RepeatResolutionText
        {
            // Localizes the text while it still holds the "{#}" marker, then swaps the marker for
            // "{0}" so that string.Format can insert the count; for example, 5 yields "Do this for
            // the next 5 conflicts." in the untranslated text.
            get { return "Do this for the next {#} conflicts.".Localize().Replace("{#}", "{0}"); }
        }

        private string _fileName;
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                // Each set reformats from the MainMessage template, so setting FileName again
                // replaces the previous name.
                _msgTxtBx.Text = string.Format(MainMessage, _fileName);
            }
        }

        private string _fileNameRenamed;
        public string FileNameRenamed
        {
            get { return _fileNameRenamed; }
            set
            {
                _fileNameRenamed = value;
                _renameTxtBx.Text = string.Format(RenameText, _fileNameRenamed);
            }
        }

        /// <summary>
        /// Set only by the OK button and keeps its default value until then.
        /// </summary>
        public NameConflictResolution Resolution { get; set; }

        public bool RepeatResolution
        {
            get { return _repeatResolutionChkBx.IsChecked == true; }
            set { _repeatResolutionChkBx.IsChecked = value; }
        }

        private int _remainingConflictCount;
        public int RemainingConflictCount
        {
            get { return _remainingConflictCount; }
            set
            {
                _remainingConflictCount = value;

                // With a count of zero or less, the repeat option is hidden, but its checked state
                // is left unchanged.
                if (_remainingConflictCount > 0)
                {
                    _repeatResolutionChkBx.Visibility = Visibility.Visible;
                }
                else
                {
                    _repeatResolutionChkBx.Visibility = Visibility.Collapsed;
                }

                _repeatResolutionChkBx.Content = string.Format(RepeatResolutionText, _remainingConflictCount);
            }
        }

        #endregion

        #region protected methods

        private void okayBtn_Click(object sender, RoutedEventArgs e)
        {
            // The group reports the selected item as a string key: "1" to "4" map in order to
            // Replace, Skip, Rename and CancelAll, and any other value falls back to Replace.
            var selectedResponse = _radBtnGroup.SelectedItem as string;
            switch (selectedResponse)
            {
                case "1":
                    Resolution = NameConflictResolution.Replace;
                    break;
                case "2":
                    Resolution = NameConflictResolution.Skip;
                    break;
                case "3":
                    Resolution = NameConflictResolution.Rename;
                    break;
                case "4":
                    Resolution = NameConflictResolution.CancelAll;
                    break;
                default:
                    Resolution = NameConflictResolution.Replace;
                    break;
            }

            this.Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (_radBtnGroup != null)
            {
                // Refuses every close, including from the title bar, until an option is selected;
                // if the group does not exist yet, the base decision stands.
                e.Cancel = _radBtnGroup.SelectedItem == null;
            }
        }

        #endregion
    }
}
