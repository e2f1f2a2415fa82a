/*
 * Per-cell states for a connector grid. Unknown is 0, so it is the default.
 */
namespace EVTARA.FIT.FiberChek.Measurement
{
    public enum RibbonConnectorCellState
    {
        Unknown,
        Pass,
        Fail,
        Error,
        Captured,
        NotFound,
        Ignored,
        Missing,
        Processing
    }
}
