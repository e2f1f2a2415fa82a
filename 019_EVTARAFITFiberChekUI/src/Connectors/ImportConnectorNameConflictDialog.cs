/*
 * Supplies the messages for the shared name-conflict dialog when an imported connector definition
 * clashes with an existing one. Each text is looked up through localization every time it is read,
 * and the choice logic stays in the base dialog.
 */
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.UI.Connectors
{
    class ImportConnectorNameConflictDialog : NameConflictDialog
    {
        public ImportConnectorNameConflictDialog(): base() { }

        public override string MainMessage
        {
            get { return "ImportConnDefConflictMessage".Localize(); }
        }
        public override string ReplaceText
        {
            get { return "ImportConnDefConflictResolution1".Localize(); }
        }
        public override string SkipText
        {
            get { return "ImportConnDefConflictResolution2".Localize(); }
        }
        public override string RenameText
        {
            get { return "ImportConnDefConflictResolution3".Localize(); }
        }
        public override string CancelAllText
        {
            get { return "Cancel all imports.".Localize(); }
        }
    }
}
