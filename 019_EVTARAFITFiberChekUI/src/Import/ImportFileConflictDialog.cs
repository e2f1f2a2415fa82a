/*
 * Name-conflict prompt for imported files. It supplies localized wording for the base dialog's
 * message and for its replace, skip, rename and cancel-all choices. While the prompt is open it
 * clears any application-wide override cursor so the user sees a normal pointer, and it puts the
 * saved cursor back when it closes.
 */
using System;
using System.Windows;
using System.Windows.Input;
using EVTARA.FIT.DotNetCommons;


namespace EVTARA.FIT.FiberChek.UI.Import
{
    
    public class ImportFileConflictDialog: NameConflictDialog
    {
        /// <summary>
        /// Override cursor that was in effect when the dialog loaded; OnClosed restores it.
        /// </summary>
        Cursor _overrideCursor;

        public ImportFileConflictDialog()
            : base()
        {

            Loaded += (o, e) =>
            {
                _overrideCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = null;
            };
            FTreeProps.SetNodeName(this, "ImportFileConflictDialog");
        }

        public override string MainMessage
        {
            get { return LocalizationExtensions.Localize("ImportFileConflict_Message1"); }
        }

        public override string ReplaceText
        {
            get { return LocalizationExtensions.Localize("ImportFileConflict_Message2"); }
        }

        public override string SkipText
        {
            get { return LocalizationExtensions.Localize("ImportFileConflict_Message3"); }
        }

        public override string RenameText
        {
            get { return LocalizationExtensions.Localize("ImportFileConflict_Message4"); }
        }

        public override string CancelAllText
        {
            get { return LocalizationExtensions.Localize("Cancel all imports."); }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Restored after the base close logic runs, so a busy cursor set by the caller comes
            // back once the prompt is gone.
            Mouse.OverrideCursor = _overrideCursor;
        }


    }
}
