/*
 * Setup group behind the View page: it copies PrioritizeImportTab from the application settings at
 * construction and writes it back on commit. The base receives the name "View" and two UI-scaling
 * event IDs.
 */
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Utils;
using System.Collections.Generic;
using EVTARA.FIT.Logging;
using EVTARA.FIT.Analytics;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
    public class ViewSetup : SetupGroup
    {
        private IFCProAppSettings _settings;

        /// <summary>
        /// Values edited on the page stay in the PrioritizeImportTab property until CommitChanges
        /// stores them.
        /// </summary>
        public ViewSetup(IEventScope eventScope, ILoggerFactory loggerFactory, IFCProAppSettings settings) 
            : base((LocalizedString)"View", eventScope, loggerFactory, EventIDs.Window.UIScalingApplied.FullName(), EventIDs.Window.UIScalingAppliedWarning.FullName())
        {
            _settings = settings;
            PrioritizeImportTab = _settings.PrioritizeImportTab;
        }

        /// <summary>
        /// Whether the Import tab is prioritized.  
        /// </summary>
        public bool PrioritizeImportTab { get; set; }

        public override void CommitChanges()
        {
            // Only a changed value is stored and reported; the analytics event records the old and
            // new values as bool strings, for example "False" and "True".
            if (_settings.PrioritizeImportTab != PrioritizeImportTab)
            {
                var changedValues = new Dictionary<string, string>();
                changedValues.Add("oldVal", _settings.PrioritizeImportTab.ToString());
                changedValues.Add("newVal", PrioritizeImportTab.ToString());
                ActivityMonitor.Instance.TrackEvent("Software Setup", "Prioritize Import Tab", changedValues);
                _settings.PrioritizeImportTab = PrioritizeImportTab;
            }
        }
    }
}
