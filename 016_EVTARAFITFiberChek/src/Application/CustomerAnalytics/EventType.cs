/*
 * Names the analytics event kinds: job start, finish and discard, fiber selection and testing,
 * images, app suspend and resume, quick-test actions, and install and uninstall events. It also
 * names whether a location is last known or current.
 */
namespace EVTARA.FIT.FiberChek.Application.CustomerAnalytics
{
    public enum EventType
    {
        StartJob,
        FinishJob,
        DiscardJob,
        SelectFiberID,
        TestFiber,
        Image,
        AppSuspend,
        AppResume,
        QuickTest_TestFiber,
        QuickTest_SaveReport,
        DralevoFeaturePackInstall,
        DralevoFeaturePackUninstall,
        CCInstall,
        CCUninstall
    }

    public enum LocationType
    {
        LastKnown,
        Current
    }
}
