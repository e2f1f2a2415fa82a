using System;
using System.Runtime.InteropServices;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Inspection;

namespace EVTARA.FIT.FiberChek.Evaluation.PInvokeSupport
{
    /// <summary>
    /// Sequential layout that must match the native zone struct field for field; reordering or
    /// resizing any field breaks the marshalling.
    /// </summary>
    public struct Zone
    {
        /// <summary>
        /// The 0 and 1 int flags stand in for booleans so the field size matches the native struct.
        /// </summary>
        public int IsActive;        //!< Boolean true or false indicating whether the zone is active. @see Zone::IsActive
        /// <summary>
        /// Fixed 41-character ANSI buffer; longer names are cut short when marshalled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 41)]
        public string Name;    //!< String containing the zone name 
        public float IdUM;   //!< Value corresponding to the zone's Inner Diameter (ID) in micrometers 
        public float OdUM;   //!< Value corresponding to the zone's Outer Diameter (OD) in micrometers @see Zone::OdUM
        public int Color;         //!< Integer representation of color value @see Zone::Color
        public int HasExclusionZone;    //!< Boolean true if the zone has an Exclusion Zone and false if it does not @see Zone::HasExclusionZone
        public float ExclusionIdUM; //!< Value corresponding to the exclusion zone's ID in micrometers @see Zone::ExclusionIdUM
        public float ExclusionOdUM; //!< Value corresponding to the exclusion zone's OD in micrometers @see Zone::ExclusionOdUM

        public float MaxDirtDiamUM;  //!< Maximum dirt diameter in micrometers @see Zone::MaxDirtDiamUM
        public float MaxDirtAreaUM2; //!< Maximum dirt area in square micrometers @see Zone::MaxDirtAreaUM2
        public float MaxSumDirtDiamUM; //!< Maximum sum diameter of all dirt particles in micrometers @see Zone::MaxSumDirtDiamUM
        public float MaxSumDirtAreaUM2; //!< Maximum sum area of all dirt particles in square micrometers @see Zone::MaxSumDirtAreaUM2
        public float MinDirtDiamUM; //!< Minimum dirt diameter in micrometers @see Zone::MinDirtDiamUM
        public float MinDirtAreaUM2; //!< Minimum dirt area in square micrometers @see Zone::MinDirtAreaUM2
        public int MaxNumDirt;  //!< Integer maximum number of dirt particles @see Zone::MaxNumDirt
        public float MaxChipExtentUM; //!< Maximum radial extent of chip particles in micrometers @see Zone::MaxChipExtentUM
        public float MaxChipDiamUM; //!< Maximum chip diameter in micrometers @see Zone::MaxChipDiamUM
        public float MaxChipAreaUM2; //!< Maximum chip area in square micrometers @see Zone::MaxChipAreaUM2
        public float MaxSumChipExtentUM; //!< Maximum sum of chip particle radial extents in micrometers @see Zone::MaxSumChipExtentUM
        public float MaxSumChipDiamUM; //!< Maximum sum of chip particle diameters in micrometers @see Zone::MaxSumChipDiamUM
        public float MaxSumChipAreaUM2; //!< Maximum sum area of chip particles in square micrometers @see Zone::MaxSumChipAreaUM2
        public float MinChipExtentUM; //!< Minimum radial extent of a chip particle in micrometers @see Zone::MinChipExtentUM
        public float MinChipDiamUM; //!< The minimum chip diameter in micrometers @see Zone::MinChipDiamUM
        public float MinChipAreaUM2; //!< Minimum chip area in square micrometers @see Zone::MinChipAreaUM2
        public int MaxNumChip;  //!< Integer maximum number of chip particles @see Zone::MaxNumChip
        public float MaxDefectDiamUM; //!< The maximum defect diameter in micrometers @see Zone::MaxDefectDiamUM
        public float MaxSumDefectAreaUM2; //!< Maximum sum of all defect particle areas in square micrometers @see Zone::MaxSumDefectAreaUM2
        public float MinDefectDiamUM; //!< Minimum defect diameter in micrometers @see Zone::MinDefectDiamUM
        public int MaxNumDefect;  //!< Integer maximum number of defect particles @see Zone::MaxNumDefect
        public float MaxScratchWidthUM; //!< Maximum scratch width in micrometers @see Zone::MaxScratchWidthUM
        public float MinScratchWidthUM; //!< The minimum scratch width in micrometers @see Zone::MinScratchWidthUM
        public int MaxNumScratch;    //!< Integer maximum number of scratches @see Zone::MaxNumScratch

        /// <summary>
        /// Every zone copied here is marked active, and its color is stored as ARGB.
        /// </summary>
        public void CopyFrom(InspectionZone zone)
        {
            IdUM = (float)zone.InnerDiameter;
            // Set to 1 whatever the profile says, so the engine evaluates every listed zone.
            IsActive = 1;
            Color = zone.OuterDiameterColor.ToArgb();
            HasExclusionZone = zone.HasExclusionZone ? 1 : 0;
            ExclusionIdUM = (float)zone.ExclusionZoneInnerDiameter;
            ExclusionOdUM = (float)zone.ExclusionZoneOuterDiameter;
            MaxChipAreaUM2 = (float)zone.MaximumChipArea;
            MaxChipDiamUM = (float)zone.MaximumChipDiameter;
            MaxChipExtentUM = (float)zone.MaximumChipRadialExtent;
            MaxDefectDiamUM = (float)zone.MaximumDefectDiameter;
            MaxDirtAreaUM2 = (float)zone.MaximumDirtArea;
            MaxDirtDiamUM = (float)zone.MaximumDirtDiameter;
            MaxNumChip = zone.MaximumNumChipParticles;
            MaxNumDefect = zone.MaximumNumDefectParticles;
            MaxNumDirt = zone.MaximumNumDirtParticles;
            MaxNumScratch = zone.MaximumNumScratches;
            MaxScratchWidthUM = (float)zone.MaximumScratchWidth;
            MaxSumChipAreaUM2 = (float)zone.MaximumChipAreaSum;
            MaxSumChipDiamUM = (float)zone.MaximumChipDiameterSum;
            MaxSumChipExtentUM = (float)zone.MaximumChipRadialExtentSum;
            MaxSumDefectAreaUM2 = (float)zone.MaximumDefectAreaSum;
            MaxSumDirtAreaUM2 = (float)zone.MaximumDirtAreaSum;
            MaxSumDirtDiamUM = (float)zone.MaximumDirtDiameterSum;
            MinChipAreaUM2 = (float)zone.MinimumChipArea;
            MinChipDiamUM = (float)zone.MinimumChipDiameter;
            MinChipExtentUM = (float)zone.MinimumChipRadialExtent;
            MinDefectDiamUM = (float)zone.MinimumDefectDiameter;
            MinDirtAreaUM2 = (float)zone.MinimumDirtArea;
            MinDirtDiamUM = (float)zone.MinimumDirtDiameter;
            MinScratchWidthUM = (float)zone.MinimumScratchWidth;
            Name = zone.Name;
            OdUM = (float)zone.OuterDiameter;
        }
    }

    /// <summary>
    /// Bit flags reported per zone; each failed rule sets its own bit, so several can be set at
    /// once.
    /// </summary>
    public class ZoneResultInfo
    {
        // Informational flags to indicate zone pass/fail states
        public const int ZONE_FAIL_MAX_DIRT_DIAM = 1;  //!< Failed maximum dirt diameter criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_MAX_DIRT_AREA = 2;  //!< Failed maximum dirt area criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_SUM_DIRT_DIAM = 4; //!< Failed maximum sum dirt diameter criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_SUM_DIRT_AREA = 8; //!< Failed maximum sum dirt area criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_NUM_DIRT = 0x10;  //!< Failed maximum number of dirt particles criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_MAX_CHIP_EXTENT = 0x20;  //!< Failed maximum chip extent criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_MAX_CHIP_DIAM = 0x40;  //!< Failed maximum chip diameter criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_MAX_CHIP_AREA = 0x80; //!< Failed maximum chip area criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_SUM_CHIP_EXTENT = 0x100;  //!< Failed sum chip extent criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_SUM_CHIP_DIAM = 0x200;  //!< Failed sum chip diameter criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_SUM_CHIP_AREA = 0x400; //!< Failed sum chip area criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_NUM_CHIP = 0x800;  //!< Failed maximum number of chip particles criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_MAX_DEFECT_DIAM = 0x1000;  //!< Failed maximum defect diamater criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_SUM_DEFECT_AREA = 0x2000;  //!< Failed sum defect area criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_NUM_DEFECT = 0x4000;  //!< Failed the maximum number of defect particles criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_NUM_SCRATCH = 0x8000; //!< Failed the maximum number of scratches criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_MAX_SCRATCH_WIDTH = 0x10000; //!< Failed maximum scratch width criteria @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        /// <summary>
        /// The SUM groups hold only the aggregate rules, meaning sum and count limits, and leave
        /// out per-particle size limits.
        /// </summary>
        public const int ZONE_FAIL_DIRT_SUM = (ZONE_FAIL_SUM_DIRT_DIAM | ZONE_FAIL_SUM_DIRT_AREA | ZONE_FAIL_NUM_DIRT); //!< @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_CHIP_SUM = (ZONE_FAIL_SUM_CHIP_DIAM | ZONE_FAIL_SUM_CHIP_AREA | ZONE_FAIL_NUM_CHIP); //!< @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_DEFECT_SUM = (ZONE_FAIL_SUM_DEFECT_AREA | ZONE_FAIL_NUM_DEFECT); //!< @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_SCRATCH_SUM = (ZONE_FAIL_NUM_SCRATCH); //!< @see ENIDetailedInspectionResults::ZoneResult::ResultFlags

        // Masks indicating dirt, scratch, chip or defect errors
        public const int ZONE_FAIL_DIRT_MASK = (ZONE_FAIL_MAX_DIRT_DIAM | ZONE_FAIL_MAX_DIRT_AREA | ZONE_FAIL_SUM_DIRT_DIAM | ZONE_FAIL_SUM_DIRT_AREA | ZONE_FAIL_NUM_DIRT); //!< @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        /// <summary>
        /// The chip mask leaves out ZONE_FAIL_MAX_CHIP_EXTENT and ZONE_FAIL_SUM_CHIP_EXTENT, so
        /// extent failures are not counted as chip failures by this mask.
        /// </summary>
        public const int ZONE_FAIL_CHIP_MASK = (ZONE_FAIL_MAX_CHIP_DIAM | ZONE_FAIL_MAX_CHIP_AREA | ZONE_FAIL_SUM_CHIP_DIAM | ZONE_FAIL_SUM_CHIP_AREA | ZONE_FAIL_NUM_CHIP); //!< @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_DEFECT_MASK = (ZONE_FAIL_MAX_DEFECT_DIAM | ZONE_FAIL_SUM_DEFECT_AREA | ZONE_FAIL_NUM_DEFECT); //!< @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
        public const int ZONE_FAIL_SCRATCH_MASK = (ZONE_FAIL_NUM_SCRATCH | ZONE_FAIL_MAX_SCRATCH_WIDTH); //!< @see ENIDetailedInspectionResults::ZoneResult::ResultFlags
    }
}
