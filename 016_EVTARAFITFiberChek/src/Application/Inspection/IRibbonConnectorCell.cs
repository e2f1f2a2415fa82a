/*
 * Read-only view of one ribbon connector cell: its measurement state, index and name.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public interface IRibbonConnectorCell
    {
        EVTARA.FIT.FiberChek.Measurement.RibbonConnectorCellState State { get; }
        int Index { get; }
        string Name { get; }
    }
}
