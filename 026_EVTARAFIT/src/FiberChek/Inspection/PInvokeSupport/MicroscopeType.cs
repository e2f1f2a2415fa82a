/*
 * One bit per microscope model. MIC_STURGEON combines the four STURGEON bits into 30, so a mask
 * test against it matches any of them. DOLPHIN is not included.
 */
using System;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    [Flags]
    public enum MicroscopeType
    {
        DOLPHIN = 1,
        MIC_STURGEON_2400 = 2,
        MIC_STURGEON_2400L = 4,
        MIC_STURGEON_2200 = 8,
        MIC_STURGEON_2080 = 16,
        MIC_STURGEON = MIC_STURGEON_2400 | MIC_STURGEON_2400L | MIC_STURGEON_2200 | MIC_STURGEON_2080
    }
}
