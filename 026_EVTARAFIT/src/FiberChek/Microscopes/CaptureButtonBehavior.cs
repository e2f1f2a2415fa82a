/*
 * Test is 0 and Freeze is 1, each with aliases. Standard continues after the alias at 2, followed
 * by Wait 3, Touch 4 and Hold 5.
 */
namespace EVTARA.FIT.FiberChek.Microscopes
{
    public enum CaptureButtonBehavior
    {
        Test,
        Freeze,
        CaptureAnalyze = Test,
        CaptureAndTest = Test,
        CaptureOnly = Freeze,
        Standard,
        Wait,
        Touch,
        Hold
    }
}
