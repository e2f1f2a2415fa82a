/*
 * Process-wide static state that describes how automation was started and what is attached to it:
 * the start mode, the remote port, UI start flags, plugin counts, and the local and remote
 * application types. The derived properties IsLocallyHosted, IsRemoteStart, HasPlugins and
 * HasAutomation are computed from this state each time they are read. AutomationUstats reads
 * HasAutomation and RemoteConnectCount to decide whether to record anything. The static
 * constructor sets the initial application types and creates an unsignaled RemoteConnectEvent.
 */
using System.Threading;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Analytics
{
    public static class AutomationSession
    {
        public static AutomationStartMode StartMode
        {
            get;
            set;
        }

        /// <summary>
        /// StartMode is never set in the static constructor, so it starts at Standalone (value 0),
        /// and this property returns false until a local mode or Unknown is assigned.
        /// </summary>
        public static bool IsLocallyHosted
        {
            get
            {
                switch (StartMode)
                {
                    case AutomationStartMode.LocalStart:
                    case AutomationStartMode.LocalStartNewThread:
                    case AutomationStartMode.LocalRun:
                    case AutomationStartMode.LegacyCOM:
                    case AutomationStartMode.Unknown:
                        return true;
                }
                return false;
            }
        }

        public static bool IsRemoteStart => StartMode == AutomationStartMode.Remote;

        public static string RemotePort
        {
            get;
            set;
        }

        public static bool StartHidden
        {
            get;
            set;
        }

        public static bool NoSplash
        {
            get;
            set;
        }

        public static int AppPluginsCount
        {
            get;
            set;
        }

        public static int WinPluginsCount
        {
            get;
            set;
        }

        public static AppType LocalAppType
        {
            get; set;
        }

        public static AppType RemoteAppType
        {
            get; set;
        }

        /// <summary>
        /// The two counts are summed, so 0 app plugins and 2 window plugins give true.
        /// </summary>
        public static bool HasPlugins => (AppPluginsCount + WinPluginsCount) > 0;

        /// <summary>
        /// This repeats the local modes from IsLocallyHosted and adds Remote. If the start mode
        /// does not match, any plugins or a known remote application type still count as
        /// automation.
        /// </summary>
        public static bool HasAutomation
        {
            get
            {
                switch (StartMode)
                {
                    case AutomationStartMode.LocalStart:
                    case AutomationStartMode.LocalStartNewThread:
                    case AutomationStartMode.LocalRun:
                    case AutomationStartMode.LegacyCOM:
                    case AutomationStartMode.Remote:
                    case AutomationStartMode.Unknown:
                        return true;
                }

                // 1.0.0.2:  User may be using plugins or simply connecting from another process
                if (HasPlugins)
                    return true;

                // The static constructor sets this to None, so this branch only fires after some
                // code assigns a remote application type.
                if (RemoteAppType != AppType.None)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// LocalAppType starts as FCPro, so DoRecordAPICall reports "lat" as 1 until the value is
        /// changed.
        /// </summary>
        static AutomationSession()
        {
            RemoteConnectEvent = new ManualResetEvent(false);
            LocalAppType = AppType.FCPro;
            RemoteAppType = AppType.None;
        }

        /// <summary>
        /// The setter is private, so only the static constructor assigns this event. It starts
        /// unsignaled, so a waiter blocks until someone calls Set on it.
        /// </summary>
        public static ManualResetEvent RemoteConnectEvent
        {
            get;
            private set;
        }

        /// <summary>
        /// AutomationUstats still records calls while this is nonzero, even when HasAutomation is
        /// false.
        /// </summary>
        public static int RemoteConnectCount
        {
            get;
            set;
        }
    }
}
