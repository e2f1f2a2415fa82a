/*
 * Hosts the profile setup view and turns the name conflicts raised by its IPCProfilesSetup data
 * context into modal dialogs. Whenever the DataContext changes, the page unhooks its two conflict
 * handlers from the old model and hooks them to the new one, so only the current model's events
 * open dialogs. Each handler copies the conflicting name, the proposed rename and the remaining
 * count from the event arguments into an import or export dialog. It shows the dialog modally and
 * writes the user's choice back into those same arguments. The header and button-text properties
 * forward to named controls, and double-clicking a listed profile runs the view or edit command.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Profiles;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
	/// <summary>
	/// Interaction logic for ProfilesSetupPage.xaml
	/// </summary>
	public partial class ProfilesSetupPage : UserControl
	{
		public ProfilesSetupPage()
		{
			InitializeComponent();

            this.DataContextChanged += this_DataContextChanged;
		}

        private void this_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any DataContext of another type becomes null through the as cast and is not wired.
            // Unhooking first stops a replaced model from still opening dialogs from this page.
            var oldModel = e.OldValue as IPCProfilesSetup;
            if (oldModel != null)
            {
                oldModel.ImportProfileConflict -= model_ImportProfileConflict;
                oldModel.ExportProfileConflict -= model_ExplortProfileConflict;
            }

            var newModel = e.NewValue as IPCProfilesSetup;
            if (newModel != null)
            {
                newModel.ImportProfileConflict += model_ImportProfileConflict;
                newModel.ExportProfileConflict += model_ExplortProfileConflict;
            }
        }

        /// <summary>
        /// Runs synchronously inside the model's raise of ImportProfileConflict. Because ShowDialog
        /// blocks until the dialog closes, Resolution and RepeatResolution are already set in e
        /// when the model's call returns.
        /// </summary>
        private void model_ImportProfileConflict(object sender, NameConflictEventArgs e)
        {
            ImportProfileNameConflictDialog dlg = new ImportProfileNameConflictDialog();
            dlg.FileName = e.Name;
            dlg.FileNameRenamed = e.NameRenamed;
            dlg.RemainingConflictCount = e.RemainingConflictCount;
            // The nearest Window among the visual ancestors becomes the owner. If the page is not
            // inside a window, FirstOrDefault gives null and the dialog has no owner.
            dlg.Owner = this.VisualAncestors().OfType<Window>().FirstOrDefault();
            dlg.ShowDialog();
            // Both results are copied only after ShowDialog returns, so they hold the dialog's
            // final state however it was closed.
            e.Resolution = dlg.Resolution;
            e.RepeatResolution = dlg.RepeatResolution;
        }

        /// <summary>
        /// Same flow as the import handler, but for ExportProfileConflict and with the export
        /// wording.
        /// </summary>
        private void model_ExplortProfileConflict(object sender, NameConflictEventArgs e)
        {
            ExportProfileNameConflictDialog dlg = new ExportProfileNameConflictDialog();
            dlg.FileName            = e.Name;
            dlg.FileNameRenamed     = e.NameRenamed;
            dlg.RemainingConflictCount = e.RemainingConflictCount;
            dlg.Owner               = this.VisualAncestors().OfType<Window>().FirstOrDefault();
            dlg.ShowDialog();
            e.Resolution            = dlg.Resolution;
            e.RepeatResolution = dlg.RepeatResolution;
        }

        /// <summary>
        /// Reads and writes the named header element directly, with no binding involved.
        /// </summary>
        public string LeftListHeader
        {
            get { return _leftListHeader.Text;  }
            set { _leftListHeader.Text = value; }
        }

        public string RightListHeader
        {
            get { return _rightListHeader.Text; }
            set { _rightListHeader.Text = value;}
        }

        public string MoveLeftButtonText
        {
            // Content is an object. A null Content returns null rather than throwing, and
            // non-string content is returned as its ToString text.
            get { return _moveLeftBtn.Content == null ? null : _moveLeftBtn.Content.ToString(); }
            set { _moveLeftBtn.Content = value; }
        }

        public string MoveRightButtonText
        {
            get { return _moveRightBtn.Content == null ? null : _moveRightBtn.Content.ToString(); }
            set { _moveRightBtn.Content = value; }
        }

        /// <summary>
        /// The view command is preferred, and edit runs only when view cannot execute. Nothing
        /// happens when the item's content is not an InspectionProfile or when neither command can
        /// execute.
        /// </summary>
        private void listBoxItem_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var item = sender as ListBoxItem;
            if (item != null)
            {
                var profile = item.Content as InspectionProfile;
                if (profile != null)
                {
                    if (_viewProfileBtn.Command.CanExecute(null))
                    {
                        _viewProfileBtn.Command.Execute(profile);
                    }
                    else if (_editProfileBtn.Command.CanExecute(null))
                    {
                        _editProfileBtn.Command.Execute(profile);
                    }
                }
            }
        }

	}


    /// <summary>
    /// Gives the shared NameConflictDialog its import wording by overriding each text property with
    /// a localized string.
    /// </summary>
    class ImportProfileNameConflictDialog : NameConflictDialog
    {
        public ImportProfileNameConflictDialog()
            : base()
        {

        }

        public override string MainMessage
        {
            get { return "ImportProfileConflict_Message1".Localize(); }
        }

        public override string ReplaceText
        {
            get { return "ImportProfileConflict_Message2".Localize(); }
        }

        public override string SkipText     
        {
            get { return "ImportProfileConflict_Message3".Localize(); }
        }

        public override string RenameText
        {
            get { return "ImportProfileConflict_Message4".Localize(); }
        }

        public override string CancelAllText
        {
            get { return "Cancel all imports.".Localize(); }
        }

    }

    /// <summary>
    /// Export counterpart of the dialog above; only the strings differ.
    /// </summary>
    class ExportProfileNameConflictDialog : NameConflictDialog
    {
        public ExportProfileNameConflictDialog()
            : base()
        {

        }

        public override string MainMessage
        {
            get { return "ExportProfileConflict_Message1".Localize(); }
        }

        public override string ReplaceText
        {
            get { return "ExportProfileConflict_Message2".Localize(); }
        }

        public override string SkipText
        {
            get { return "ExportProfileConflict_Message3".Localize(); }
        }

        public override string RenameText
        {
            get { return "ExportProfileConflict_Message4".Localize(); }
        }

        public override string CancelAllText
        {
            get { return "Cancel all exports.".Localize(); }
        }

    }


}
