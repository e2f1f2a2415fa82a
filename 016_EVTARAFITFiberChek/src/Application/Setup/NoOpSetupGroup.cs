/*
 * Setup group with no settings of its own: it only hands its name, scope, logger factory and both
 * setup close events to the base.
 */
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    public class NoOpSetupGroup : SetupGroup
    {
        public NoOpSetupGroup(string name, IEventScope eventScope, ILoggerFactory loggerFactory)
            : base((LocalizedString)name, eventScope, loggerFactory,
            EventIDs.Window.SoftwareSetupPreviewClosed.FullName(),
            EventIDs.Window.SoftwareSetupClosed.FullName()
        )
        {

        }

        /// <summary>
        /// Nothing to save, as the class keeps no state.
        /// </summary>
        public override void CommitChanges()
        {
            // do nothing
        }
    }
}
