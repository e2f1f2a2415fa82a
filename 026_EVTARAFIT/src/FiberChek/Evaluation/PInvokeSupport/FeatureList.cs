/*
 * Sequential-layout structs and enums that carry feature analysis data across the native boundary:
 * particle and scratch measurements in micrometres, per-zone pass/fail tallies, and lists of
 * features and zones with separate counts. Field order and width define the native layout, so
 * reordering or retyping a field changes what native code reads.
 */
using System;
using System.Runtime.InteropServices;

namespace EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport
{
    [StructLayout(LayoutKind.Sequential)]
    public struct FeatureList
    {
        /// <summary>
        /// This is a separate 32-bit count stored next to the array.
        /// </summary>
        [MarshalAs(UnmanagedType.I4)]
        public int numFeatures;

        public Feature[] Features;
    }

    /// <summary>
    /// DIRT is 0 and CHIP is 1, passed as a 4-byte integer by ParticleData.Kind.
    /// </summary>
    public enum ParticleType
    {
        DIRT,

        CHIP,
    }

    public enum FeatureType
    {
        UNDEFINED,

        PARTICLE,

        SCRATCH
    }

    /// <summary>
    /// LIGHT is 0 and DARK is 1, the same order as Inspection.ScratchType, but the two are distinct
    /// types.
    /// </summary>
    public enum ScratchType
    {
        LIGHT,

        DARK,
    }

    /// <summary>
    /// Made of one 4-byte enum followed by seven 4-byte floats, so the struct is 32 bytes with no
    /// padding.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ParticleData
    {
        [MarshalAs(UnmanagedType.I4)]
        public ParticleType Kind;

        [MarshalAs(UnmanagedType.R4)]
        public float XCentroidUM;

        [MarshalAs(UnmanagedType.R4)]
        public float YCentroidUM;

        [MarshalAs(UnmanagedType.R4)]
        public float MinRadiusHoleUM;

        [MarshalAs(UnmanagedType.R4)]
        public float MaxRadiusHoleUM;

        [MarshalAs(UnmanagedType.R4)]
        public float DiameterUM;

        [MarshalAs(UnmanagedType.R4)]
        public float AreaUM2;

        [MarshalAs(UnmanagedType.R4)]
        public float Contrast;
    }

    /// <summary>
    /// Made of one 4-byte enum, seven floats and two bytes. That is 34 bytes of data, padded to 36
    /// because the largest field aligns to 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ScratchData
    {
        [MarshalAs(UnmanagedType.I4)]
        public ScratchType Polarity;

        [MarshalAs(UnmanagedType.R4)]
        public float X1UM;

        [MarshalAs(UnmanagedType.R4)]
        public float Y1UM;

        [MarshalAs(UnmanagedType.R4)]
        public float X2UM;

        [MarshalAs(UnmanagedType.R4)]
        public float Y2UM;

        [MarshalAs(UnmanagedType.R4)]
        public float LengthUM;

        [MarshalAs(UnmanagedType.R4)]
        public float WidthUM;

        [MarshalAs(UnmanagedType.R4)]
        public float Quality;

        /// <summary>
        /// These are single unmanaged bytes rather than bools, so each takes one byte in the
        /// layout.
        /// </summary>
        public byte IntersectsCore;

        public byte Zones;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ZoneList
    {
        [MarshalAs(UnmanagedType.I4)]
        public int numZones;

        public Zone[] Zones;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ZoneResults
    {
        private Int32 NumZones;
        private ZoneResult[] Results;
    }

    /// <summary>
    /// Holds nineteen 4-byte fields, 76 bytes in total. IsFail is an Int32 rather than a bool,
    /// which keeps it at a fixed 4 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ZoneResult
    {
        public Int32 IsFail;
        // Dirt / Particles
        public Single SumDirtDiam;
        public Single SumDirtArea;
        public Int32 NumDirt;
        public Int32 NumOverMaxDirt;
        public Int32 NumIgnoredDirt;
        // Chips / Particles
        public Single SumChipExtent;
        public Single SumChipDiam;
        public Single SumChipArea;
        public Int32 NumChip;
        public Int32 NumOverMaxChip;
        public Int32 NumIgnoredChip;
        // Defects / Combination
        public Single SumDefectArea;
        public Int32 NumDefect;
        public Int32 NumOverMaxDefect;
        public Int32 NumIgnoredDefect;
        // Scratches / Combination
        public Int32 NumScratch;
        public Int32 NumOverMaxScratch;
        public Int32 NumIgnoredScratch;
    }
}
