using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// An interface that drives an SFC device histogram
    /// value up or down by changing the exposure limit.
    /// </summary>
    public interface IExposureFinder : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the live histograms that are measured.
        /// </summary>
        ILiveHistogramSource LiveHistogramSource { get; set; }

        // The algorithm type
        ExpFinderAlgorithm Algorithm { get; set; }

        // Metric to target
        TargetMetric TargetMetric { get; set; }

        // Number of histograms to average to determine % bin saturation
        int NumHistogramsToAverage { get; set; }

        // Number of bins to consider for calculating % bin saturation
        int SaturationBinCount { get; set; }

        // Threshold which defines an acceptable percent saturation value for the hist bin
        int SaturationThreshold { get; set; }

        // Percent to use to determine saturation (i.e. binCount amount == SaturationPercent * lowestBin)
        double SaturationPercent { get; set; }

        // Target total number of pixels in the last n-bins (i.e. num pixels in the last n bins == this value),
        // where n is specified by the SaturationBinCount property.
        int HistogramTarget { get; set; }

        // Percent error tolerance for the HistogramTarget (i.e. +-SearchTolerance%)
        double SearchTolerance { get; set; }

        /// <summary>
        /// Blocks until it converges or is aborted; returns false and leaves finalExposure
        /// unreliable when it fails.
        /// </summary>
        bool FindExposure(double initialExposure, out double finalExposure);

        /// <summary>
        /// Ends FindExposure early, so it returns false.
        /// </summary>
        void Abort();

        /// <summary>
        /// Lowest exposure the search can use.
        /// </summary>
        double LowerBound { get; }

        /// <summary>
        /// Highest exposure the search can use.
        /// </summary>
        double UpperBound { get; }

        // The number of frames to ignore after changing exposure
        // times in the "Classic" algorithm
        int SettlingFrameCount { get; set; }

        // The slope to use when updating exposure times in the Proportional algorithm
        double ProportionalSlope { get; set; }

        // The current value for the target metric
        double CurrentValue { get; }

        // The error as measured by:
        // (target - curentValue).  A -Error indicates that currentValue > target.
        double Error { get; }
    }
}
