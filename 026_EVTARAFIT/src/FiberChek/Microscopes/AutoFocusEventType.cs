/*
 * Only three distinct values exist. Started is 0; Ended, Completed, DoneFocusing and
 * IAutoFocusCompleted are 1; Focusing is 2.
 */
namespace EVTARA.FIT.FiberChek.Microscopes
{
    public enum AutoFocusEventType
    {
        AutoFocusStarted,
        AutoFocusFinished,
        ManualFocusStep,
        Started = AutoFocusStarted,
        Ended = AutoFocusFinished,
        Completed = AutoFocusFinished,
        DoneFocusing = AutoFocusFinished,
        IAutoFocusCompleted = AutoFocusFinished,
        Focusing = ManualFocusStep
    }
}
