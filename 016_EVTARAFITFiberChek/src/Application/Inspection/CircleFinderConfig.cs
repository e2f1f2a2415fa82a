/*
 * Holds an optional set of circle-finder settings, where a null property means not configured.
 * CopyTo writes only the configured values onto a finder. CopyFrom reads a finder's values back,
 * by default leaving out those that equal the built-in defaults, so the config stores only
 * overrides.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class CircleFinderConfig
    {
        public FiberType? FiberType { get; set; }
        public Double? ApproximateUMPP { get; set; }
        public Double? MinimumUMPP { get; set; }
        public Double? MaximumUMPP { get; set; }
        public Double? Sensitivity { get; set; }
        public Double? CladdingDiameterUM { get; set; }

        /// <summary>
        /// Properties that are not set leave the finder's current values in place.
        /// </summary>
        public void CopyTo(ICircleFinder circleFinder)
        {
            if (FiberType.HasValue)
            {
                circleFinder.FiberType = FiberType.Value;
            }
            if (ApproximateUMPP.HasValue)
            {
                circleFinder.ApproximateUMPP = ApproximateUMPP.Value;
            }
            if (MinimumUMPP.HasValue)
            {
                circleFinder.MinimumUMPP = MinimumUMPP.Value;
            }
            if (MaximumUMPP.HasValue)
            {
                circleFinder.MaximumUMPP = MaximumUMPP.Value;
            }
            if (Sensitivity.HasValue)
            {
                circleFinder.Sensitivity = Sensitivity.Value;
            }
            if (CladdingDiameterUM.HasValue)
            {
                circleFinder.CladdingDiameterUM = CladdingDiameterUM.Value;
            }
        }
        /// <summary>
        /// The defaults are Singlemode, 1.0, 0.1, 2.0, 0.5 and 125.0, compared exactly. A skipped
        /// value does not clear the property, so it keeps what it held before. For example, a
        /// finder at Sensitivity 0.5 with cladding 80 fills a new config with only
        /// CladdingDiameterUM = 80.
        /// </summary>
        public void CopyFrom(ICircleFinder circleFinder, bool skipDefaultValues = true)
        {
            // The enum is written in full because, inside this class, FiberType names the
            // property.
            if (!skipDefaultValues || circleFinder.FiberType != EVTARA.FIT.FiberChek.FiberType.Singlemode)
            {
                FiberType = circleFinder.FiberType;
            }
            if (!skipDefaultValues || circleFinder.ApproximateUMPP != 1.0)
            {
                ApproximateUMPP = circleFinder.ApproximateUMPP;
            }
            if (!skipDefaultValues || circleFinder.MinimumUMPP != 0.1)
            {
                MinimumUMPP = circleFinder.MinimumUMPP;
            }
            if (!skipDefaultValues || circleFinder.MaximumUMPP != 2.0)
            {
                MaximumUMPP = circleFinder.MaximumUMPP;
            }
            if (!skipDefaultValues || circleFinder.Sensitivity != 0.5)
            {
                Sensitivity = circleFinder.Sensitivity;
            }
            if (!skipDefaultValues || circleFinder.CladdingDiameterUM  != 125.0)
            {
                CladdingDiameterUM = circleFinder.CladdingDiameterUM;
            }
        }
    }
}
