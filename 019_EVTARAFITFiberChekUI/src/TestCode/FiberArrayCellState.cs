/*
 * Six states a fiber array cell can take; Unknown is the zero default value.
 */
namespace EVTARA.FIT.FiberChek.UI.TestCode
{
    public enum FiberArrayCellState
    {
        Unknown,
        Pass,
        Fail,
        Error,
        Captured,
        Hole,
    }
}
