/*
 * Stores optional histogram-processing switches and the moving-average length, with null meaning
 * not set. CopyTo applies the set values to a processor. CopyFrom captures a processor's values,
 * by default only those that differ from the defaults.
 */
using System;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    public class HistogramProcessorConfig
    {
        public Boolean? EnableOtsuMode { get; set; }
        public Boolean? EnableMovingAve { get; set; }
        public Boolean? AverageBins { get; set; }
        public Boolean? AverageStats { get; set; }
        public Int32? MovingAveLength { get; set; }

        public void CopyTo(IHistogramProcessor histogramProcessor)
        {
            if (EnableOtsuMode.HasValue)
            {
                histogramProcessor.EnableOtsuMode = EnableOtsuMode.Value;
            }
            if (EnableMovingAve.HasValue)
            {
                histogramProcessor.EnableMovingAve = EnableMovingAve.Value;
            }
            if (AverageBins.HasValue)
            {
                histogramProcessor.AverageBins = AverageBins.Value;
            }
            if (AverageStats.HasValue)
            {
                histogramProcessor.AverageStats = AverageStats.Value;
            }
            if (MovingAveLength.HasValue)
            {
                histogramProcessor.MovingAveLength = MovingAveLength.Value;
            }
        }
        /// <summary>
        /// For the four switches the default is false, so with skipDefaultValues only switches that
        /// are on get recorded. The length is recorded unless it is 10. For example, a processor
        /// with the moving average on and a length of 10 gives a new config where only
        /// EnableMovingAve is true. Skipped values are not cleared.
        /// </summary>
        public void CopyFrom(IHistogramProcessor histogramProcessor, bool skipDefaultValues = true)
        {
            if (!skipDefaultValues || histogramProcessor.EnableOtsuMode == true)
            {
                EnableOtsuMode = histogramProcessor.EnableOtsuMode;
            }
            if (!skipDefaultValues || histogramProcessor.EnableMovingAve == true)
            {
                EnableMovingAve = histogramProcessor.EnableMovingAve;
            }
            if (!skipDefaultValues || histogramProcessor.AverageBins == true)
            {
                AverageBins = histogramProcessor.AverageBins;
            }
            if (!skipDefaultValues || histogramProcessor.AverageStats == true)
            {
                AverageStats = histogramProcessor.AverageStats;
            }
            if (!skipDefaultValues || histogramProcessor.MovingAveLength != 10)
            {
                MovingAveLength = histogramProcessor.MovingAveLength;
            }
        }
    }
}
