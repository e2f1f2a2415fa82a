/*
 * Names the startup actions for a window: none, go live, or open a file.
 */
namespace EVTARA.FIT.FiberChek.Application
{
    public enum WindowStartupAction
    {
        None,
        GoLive,
        OpenFile
    }
}
