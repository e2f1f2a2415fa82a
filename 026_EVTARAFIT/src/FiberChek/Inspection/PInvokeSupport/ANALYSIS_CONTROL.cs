/*
 * Input block for native analysis: four sensitivities, zone and centration values in micrometres,
 * integer switches and counts, a fiber kind, a center point in pixels and a microscope type. All
 * 18 fields are 4 bytes wide, so Pack 8 adds no padding and the struct is 72 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Inspection.PInvokeSupport
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 8)]
    public struct ANALYSIS_CONTROL
    {
        [MarshalAs(UnmanagedType.R4)]
        public float DirtSensitivity;

        [MarshalAs(UnmanagedType.R4)]
        public float ChipSensitivity;

        [MarshalAs(UnmanagedType.R4)]
        public float FerruleSensitivity;

        [MarshalAs(UnmanagedType.R4)]
        public float ScratchSensitivity;

        [MarshalAs(UnmanagedType.R4)]
        public float CoreDiamUM;

        [MarshalAs(UnmanagedType.R4)]
        public float CladdingDiamUM;

        [MarshalAs(UnmanagedType.R4)]
        public float MaxZoneDiamUM;

        [MarshalAs(UnmanagedType.R4)]
        public float MinCentrationUM;

        /// <summary>
        /// These are plain 4-byte integers, so the native side receives the exact int values set
        /// here.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int ShowOutlinePixels;

        [MarshalAs(UnmanagedType.I4)]
        public int FindScratches;

        [MarshalAs(UnmanagedType.I4)]
        public int FindDarkScratches;

        [MarshalAs(UnmanagedType.I4)]
        public int MaxScratches;

        /// <summary>
        /// This is a plain int. Nothing in the struct ties it to a particular enum, so the caller
        /// chooses the numeric value.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int FiberKind;

        [MarshalAs(UnmanagedType.I4)]
        public int IsLowMagPass;

        [MarshalAs(UnmanagedType.I4)]
        public int FindCenter;

        [MarshalAs(UnmanagedType.R4)]
        public float XCenterPix;

        [MarshalAs(UnmanagedType.R4)]
        public float YCenterPix;

        [MarshalAs(UnmanagedType.I4)]
        public int MicroscopeType;
    };
}
