using System;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    /// <summary>
    /// Focus calibration of one optical system (see CLibFocusSupportedOptics): the nominal focus
    /// value, the focus offset, and the distortion mask that says how the sensor bins and which
    /// lines the distortion calculation skips.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct OPTICAL_SYSTEM
    {
        [MarshalAs(UnmanagedType.I4)]
        public int NominalFocus;

        [MarshalAs(UnmanagedType.I4)]
        public int FocusOffset;

        [MarshalAs(UnmanagedType.I4)]
        public int DistortionMask;

        public OPTICAL_SYSTEM(int nominalFocus, int focusOffset, int distortionMask)
        {
            NominalFocus = nominalFocus;
            FocusOffset = focusOffset;
            DistortionMask = distortionMask;
        }
    }
}
