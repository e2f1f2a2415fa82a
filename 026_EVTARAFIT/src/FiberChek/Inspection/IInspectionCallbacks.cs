/*
 * Callback hooks for the stages of an inspection. Only the final one receives the combined result.
 */
namespace EVTARA.FIT.FiberChek.Inspection
{
    public interface IInspectionCallbacks
    {
        void InspectionStarted();

        void InspectionCaptureCompleted();

        void InspectionCompleted(CombinedInspectionResult result);
    }
}
