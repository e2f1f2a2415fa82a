/*
 * Bit flags where Dual (3) is Low|High. Mag5X, Mag10X and MagBoth are aliases of those three
 * values.
 */
using System;

namespace EVTARA.FIT.FiberChek.Measurement
{
    [Flags]
    public enum FiberImageMag
    {
        Unknown = 0x0,
        Low = 0x1,
        High = 0x2,
        Dual = 0x3,
        Mag5X = Low,
        Mag10X = High,
        MagBoth = Dual
    }
}
