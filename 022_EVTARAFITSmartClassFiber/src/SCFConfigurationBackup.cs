/*
 * Plain data classes for an inspection setup. A profile holds fiber geometry, sensitivities and
 * scratch settings plus one criteria object. The criteria hold core-saturation and epoxy-gap
 * limits and a list of zones. Each zone sets diameter bounds, defect, scratch, dirt and chip
 * limits, and an optional exclusion ring. Nothing here checks values or relations, such as an
 * inner diameter being below the outer one.
 */
using System.Collections.Generic;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Graphix;


namespace EVTARA.FIT.SmartClassFiber
{
	public class SCFInspectionProfile
	{
	    public SCFInspectionProfile()
	    {
	        Criteria = new SCFInspectionCriteria();
	    }
        public string Name { get; set; }
        public string FiberType { get; set; }
        public double CladdingDiameter { get; set; }
        public double CoreDiameter { get; set; }
        public double FerruleDiameter { get; set; }
        public double CladdingChipSensitivity { get; set; }
        public double CladdingDirtSensitivity { get; set; }
        public double FerruleDirtSensitivity { get; set; }
        public double ScratchSensitivity { get; set; }
        public bool FindScratches { get; set; }
        public bool FindDarkScratches { get; set; }
        public int MaximumNumScratches { get; set; }
        public bool EnableEndfaceDetection { get; set; }
        /// <summary>
        /// Created by the constructor and only replaceable inside the class, so a new profile never
        /// has null criteria and callers fill this instance in place.
        /// </summary>
        public SCFInspectionCriteria Criteria { get; private set; }
    }
	public class SCFInspectionCriteria
	{
        public SCFInspectionCriteria()
        {
            // Starts as an empty List that callers fill through the Zones property; zones stay in
            // the order they were added.
            Zones = new List<SCFInspectionZone>();
        }
        public double MaxCoreSaturationPercent { get; set; }
        public double MaxEpoxyRingGap { get; set; }
        /// <summary>
        /// The setter is private, so callers add or remove zones on the existing list instead of
        /// assigning a new one.
        /// </summary>
        public IList<SCFInspectionZone> Zones { get; private set; }
	}
	public class SCFInspectionZone
	{
        public string Name { get; set; }
        public double InnerDiameter { get; set; }
        public double OuterDiameter { get; set; }
        public int OuterDiameterColor { get; set; }
        public double MinimumDefectDiameter { get; set; }
        public double MaximumDefectDiameter { get; set; }
        public double MaximumDefectAreaSum { get; set; }
        public int MaximumNumDefectParticles { get; set; }
        public double MinimumScratchWidth { get; set; }
        public double MaximumScratchWidth { get; set; }
        public int MaximumNumScratches { get; set; }
        public double MinimumDirtDiameter { get; set; }
        public double MaximumDirtDiameter { get; set; }
        public double MaximumDirtDiameterSum { get; set; }
        public double MinimumDirtArea { get; set; }
        public double MaximumDirtArea { get; set; }
        public double MaximumDirtAreaSum { get; set; }
        public int MaximumNumDirtParticles { get; set; }
        public double MinimumChipDiameter { get; set; }
        public double MaximumChipDiameter { get; set; }
        public double MaximumChipDiameterSum { get; set; }
        public double MinimumChipRadialExtent { get; set; }
        public double MaximumChipRadialExtent { get; set; }
        public double MaximumChipRadialExtentSum { get; set; }
        public double MinimumChipArea { get; set; }
        public double MaximumChipArea { get; set; }
        public double MaximumChipAreaSum { get; set; }
        public int MaximumNumChipParticles { get; set; }
        /// <summary>
        /// Nothing here ties this flag to the two exclusion diameters below; they keep whatever
        /// values were set whether the flag is true or false.
        /// </summary>
        public bool HasExclusionZone { get; set; }
        public double ExclusionZoneInnerDiameter { get; set; }
        public double ExclusionZoneOuterDiameter { get; set; }
	}
}
