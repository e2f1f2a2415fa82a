/*
 * Stores optional overrides for the exposure finder, with null meaning not set. CopyTo applies
 * each set value to an exposure finder and leaves the others as they are. CopyFrom captures the
 * finder's values, by default only those that differ from the built-in defaults. Running CopyFrom
 * on one finder and CopyTo on another transfers just the non-default settings.
 */
using System;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class ExposureFinderConfig
    {
        public ExpFinderAlgorithm? Algorithm { get; set; }
        public TargetMetric? TargetMetric { get; set; }
        public Int32? NumHistogramsToAverage { get; set; }
        public Int32? SaturationBinCount { get; set; }
        public Int32? SaturationThreshold { get; set; }
        public Double? SaturationPercent { get; set; }
        public Int32? HistogramTarget { get; set; }
        public Double? SearchTolerance { get; set; }
        public Int32? SettlingFrameCount { get; set; }
        public Double? ProportionalSlope { get; set; }

        /// <summary>
        /// Nothing here checks ranges, so the finder receives each stored value as it is.
        /// </summary>
        public void CopyTo(IExposureFinder exposureFinder)
        {
            if (Algorithm.HasValue)
            {
                exposureFinder.Algorithm = Algorithm.Value;
            }
            if (TargetMetric.HasValue)
            {
                exposureFinder.TargetMetric = TargetMetric.Value;
            }
            if (NumHistogramsToAverage.HasValue)
            {
                exposureFinder.NumHistogramsToAverage = NumHistogramsToAverage.Value;
            }
            if (SaturationBinCount.HasValue)
            {
                exposureFinder.SaturationBinCount = SaturationBinCount.Value;
            }
            if (SaturationThreshold.HasValue)
            {
                exposureFinder.SaturationThreshold = SaturationThreshold.Value;
            }
            if (SaturationPercent.HasValue)
            {
                exposureFinder.SaturationPercent = SaturationPercent.Value;
            }
            if (HistogramTarget.HasValue)
            {
                exposureFinder.HistogramTarget = HistogramTarget.Value;
            }
            if (SearchTolerance.HasValue)
            {
                exposureFinder.SearchTolerance = SearchTolerance.Value;
            }
            if (SettlingFrameCount.HasValue)
            {
                exposureFinder.SettlingFrameCount = SettlingFrameCount.Value;
            }
            if (ProportionalSlope.HasValue)
            {
                exposureFinder.ProportionalSlope = ProportionalSlope.Value;
            }
        }
        /// <summary>
        /// The defaults compared are Linear, Average, 1, 5, 500, 0.5, 175, 1.0, 10 and 8.5, with
        /// exact equality for the doubles. Passing false for skipDefaultValues copies all ten
        /// settings. A skipped setting is not reset to null, so on a reused config it keeps its
        /// earlier value. For example, a finder whose HistogramTarget is 200, with everything else
        /// at default, yields a new config with only HistogramTarget = 200.
        /// </summary>
        public void CopyFrom(IExposureFinder exposureFinder, bool skipDefaultValues = true)
        {
            if (!skipDefaultValues || exposureFinder.Algorithm != ExpFinderAlgorithm.Linear)
            {
                Algorithm = exposureFinder.Algorithm;
            }
            // The enum type is qualified with its namespace because, inside this class,
            // TargetMetric refers to the property.
            if (!skipDefaultValues || exposureFinder.TargetMetric != Inspection.TargetMetric.Average)
            {
                TargetMetric = exposureFinder.TargetMetric;
            }
            if (!skipDefaultValues || exposureFinder.NumHistogramsToAverage != 1)
            {
                NumHistogramsToAverage = exposureFinder.NumHistogramsToAverage;
            }
            if (!skipDefaultValues || exposureFinder.SaturationBinCount != 5)
            {
                SaturationBinCount = exposureFinder.SaturationBinCount;
            }
            if (!skipDefaultValues || exposureFinder.SaturationThreshold != 500)
            {
                SaturationThreshold = exposureFinder.SaturationThreshold;
            }
            if (!skipDefaultValues || exposureFinder.SaturationPercent != 0.5)
            {
                SaturationPercent = exposureFinder.SaturationPercent;
            }
            if (!skipDefaultValues || exposureFinder.HistogramTarget != 175)
            {
                HistogramTarget = exposureFinder.HistogramTarget;
            }
            if (!skipDefaultValues || exposureFinder.SearchTolerance != 1.0)
            {
                SearchTolerance = exposureFinder.SearchTolerance;
            }
            if (!skipDefaultValues || exposureFinder.SettlingFrameCount != 10)
            {
                SettlingFrameCount = exposureFinder.SettlingFrameCount;
            }
            if (!skipDefaultValues || exposureFinder.ProportionalSlope != 8.5)
            {
                ProportionalSlope = exposureFinder.ProportionalSlope;
            }
        }
    }
}
