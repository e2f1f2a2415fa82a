/*
 * Enumerations shared by the automation session and usage-recording code: the kind of host
 * application, how automation was started, and which family of code made an API call.
 */
namespace EVTARA.FIT.Analytics
{
    public enum AppType
    {
        None,
        FCPro,
        DotNET,
        ExampleCode,
        PythonDotNET,
        LabView,
        Native,
        Unknown,
    }

    public enum AutomationStartMode
    {
        Standalone,
        LocalStart,
        LocalStartNewThread,
        LocalRun,
        LegacyCOM,
        Remote,
        Unknown,
        BATPreLaunch,
        /// <summary>
        /// This is an alias, so API_AsyncStart and LocalStartNewThread are the same value and
        /// compare equal.
        /// </summary>
        API_AsyncStart = LocalStartNewThread,
    }

    public enum CallerFamily
    {
        Unknown,
        Internal,
        External,
        ExampleCode,
        AutomationHelpers,
        Remote,
    }
}
