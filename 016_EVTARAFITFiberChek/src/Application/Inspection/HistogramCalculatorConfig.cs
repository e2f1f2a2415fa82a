/*
 * Carries optional region-of-interest settings for a histogram calculator, where null means not
 * set. CopyTo pushes the set values onto a calculator. CopyFrom pulls them back and skips default
 * values unless told not to.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class HistogramCalculatorConfig
    {
        public RegionOfInterestType? ROIType { get; set; }
        public RegionOfInterestPolarity? ROIPolarity { get; set; }
        public Double? AddedRadiusUM { get; set; }

        /// <summary>
        /// Values that are not set leave the calculator unchanged.
        /// </summary>
        public void CopyTo(IHistogramCalculator histogramCalculator)
        {
            if (ROIType.HasValue)
            {
                histogramCalculator.ROIType = ROIType.Value;
            }
            if (ROIPolarity.HasValue)
            {
                histogramCalculator.ROIPolarity = ROIPolarity.Value;
            }
            if (AddedRadiusUM.HasValue)
            {
                histogramCalculator.AddedRadiusUM = AddedRadiusUM.Value;
            }
        }

        /// <summary>
        /// Defaults are Disabled, Keep and 0.0; when skipDefaultValues is set, values
        /// equal to these are left unset.
        /// </summary>
        public void CopyFrom(IHistogramCalculator histogramCalculator, bool skipDefaultValues = true)
        {
            // A skipped value is not reset, so the property keeps whatever it held before; on a
            // new config that is null.
            if (!skipDefaultValues || histogramCalculator.ROIType != RegionOfInterestType.Disabled)
            {
                ROIType = histogramCalculator.ROIType;
            }
            if (!skipDefaultValues || histogramCalculator.ROIPolarity != RegionOfInterestPolarity.Keep)
            {
                ROIPolarity = histogramCalculator.ROIPolarity;
            }
            if (!skipDefaultValues || histogramCalculator.AddedRadiusUM != 0.0)
            {
                AddedRadiusUM = histogramCalculator.AddedRadiusUM;
            }
        }
    }
}
