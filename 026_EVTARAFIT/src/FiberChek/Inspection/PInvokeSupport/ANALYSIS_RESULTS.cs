/*
 * Output block from native analysis: fiber center and diameter in pixels, a core saturation value
 * and a feature count. It has five 4-byte fields, 20 bytes in total.
 */
using System;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    public struct ANALYSIS_RESULTS
    {
        [MarshalAs(UnmanagedType.R4)]
        public float XCenterPix;

        [MarshalAs(UnmanagedType.R4)]
        public float YCenterPix;

        [MarshalAs(UnmanagedType.R4)]
        public float FiberDiameterPix;

        [MarshalAs(UnmanagedType.R4)]
        public float CoreSaturation;

        [MarshalAs(UnmanagedType.I4)]
        public int NumFeatures;
    };
}
