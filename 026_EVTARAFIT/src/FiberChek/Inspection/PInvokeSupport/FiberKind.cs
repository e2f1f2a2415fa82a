/*
 * One bit per fiber kind, so kinds can be combined with OR. UNDEFINED is 0, and SFP is bit 7
 * (128).
 */
using System;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    [Flags]
    public enum FiberKind
    {
        UNDEFINED = 0,
        SIMPLEX = 1,
        RIBBON = 2,
        JEWEL = 4,
        BALLLENS = 8,
        CUSTOM = 16,
        E2000 = 32,
        FLATLENS = 64,
        SFP = 128
    }
}
