/*
 * Bit flags where Calibration (3) is Lighting|Spatial.
 */
using System;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    [Flags]
    public enum CalibrationMode
    {
        None = 0,
        Lighting = 1,
        Spatial = 2,
        Calibration = 3
    }
}
