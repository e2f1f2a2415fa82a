/*
 * Shows the project-import variant of the name-conflict dialog by supplying its message texts and
 * by managing the mouse cursor while it is open. When the dialog loads, it saves the current
 * Mouse.OverrideCursor and clears it, so any busy cursor set by the import is not shown over the
 * dialog. When the dialog closes, it puts the saved cursor back.
 */
using System;
using System.Windows;
using EVTARA.FIT.DotNetCommons;
using System.Windows.Input;

namespace EVTARA.FIT.FiberChek.UI.Import
{
    public class ProjectImportConflictDialog : NameConflictDialog
    {
        public ProjectImportConflictDialog()
        {
            // The saved cursor is read only once Loaded fires; if it never fires, _overrideCursor
            // stays null and closing the dialog clears the override.
            this.Loaded += (o, e)=>
                {
                    _overrideCursor = Mouse.OverrideCursor;
                    Mouse.OverrideCursor = null;
                };
        }

        private Cursor _overrideCursor;
        protected override void OnClosed(EventArgs e)
        {
 	        base.OnClosed(e);
            // Restored after the base close handling, so the saved cursor returns once the dialog
            // is gone.
            Mouse.OverrideCursor = _overrideCursor;
        }

        #region Public Properties

        public override string MainMessage
        {
            get { return "ImportFileConflict_Message1".Localize(); }
        }

        public override string ReplaceText
        {
            get { return "ImportFileConflict_Message2".Localize(); }
        }

        public override string SkipText
        {
            get { return "ImportFileConflict_Message3".Localize(); }
        }

        public override string RenameText
        {
            get { return "ImportFileConflict_Message4".Localize(); }
        }

        public override string CancelAllText
        {
            // Unlike the four localized texts above, this text and the next are fixed English
            // strings.
            get { return "Cancel project import."; }
        }

        public override string RepeatResolutionText
        {
            // The {0} placeholder is returned unfilled.
            get { return "Do this for the next {0} conflicts in this project."; }
        }
        #endregion

        private void this_Loaded(object o, RoutedEventArgs e)
        {
            _overrideCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
        }
    }
}
