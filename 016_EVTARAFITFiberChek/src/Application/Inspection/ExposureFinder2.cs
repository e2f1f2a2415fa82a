using EVTARA.FIT.FiberChek.Graphix;
using System;
using System.Linq;
using System.ComponentModel;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// This class implements the IExposureFinder interface. This service uses
    /// live histograms coming from the microscope to repeatedly adjust the exposure
    /// until the desired result is reached.
    /// </summary>
    public class ExposureFinder2 : IExposureFinder, IDisposable, INotifyPropertyChanged
    {
        static ILogger Logger = LoggingService.GetLogger(typeof(ExposureFinder2));

        /// <summary>
        /// Private field for interface INotifyPropertyChanged, event PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Private methods for interface INotifyPropertyChanged, event PropertyChanged
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region private class fields

        private IMicroscope _mic;
        private ILiveHistogramSource _histogramSource;
        private ExpFinderAlgorithm _algorithm;
        private bool _abort;
        private double _lowerBound;
        private double _upperBound;
        private DateTime _lastFrameTime;
        private int _frameCount;
        private int _histogramCount;
        private System.Threading.AutoResetEvent _frameWaitHandle;
        private Histogram _curHistogram;
        private double _currentExposure;
        private TargetMetric _targetMetric;
        private int _histogramsToAve = 1;
        private int _saturationBinCount = 5;
        private int _saturationThreshold = 500;
        private double _saturationPercent = 0.5;
        private int _histogramTarget = 175;
        private double _searchTolerance = 1;

        #endregion

        #region Constructors (and an Initializer and a Destructor)

        /// <summary>
        /// Constructor for basic microscopes that don't provide a live histogram stream.
        /// </summary>
        /// <param name="microscope"></param>
        public ExposureFinder2(IMicroscope microscope)
        {
            _mic = microscope;

            // Starts unsignalled so a search never acts on a histogram that arrived before it
            // started.
            _frameWaitHandle = new System.Threading.AutoResetEvent(false);
        }        

        /// <summary>
        /// This constructor is set up to work with both live histogram and non-live histogram FOP100 microscopes.
        /// All microscopes should have a histogram source capable of capturing final still images from the microscope.
        /// Only the microscopes that have the "LiveHistogram" microscope capability will have a LiveHistogramSource
        /// capable of capturing live histograms while the microscope is still.
        /// </summary>
        /// <param name="microscope"></param>
        /// <param name="histogramSource"></param>
        public ExposureFinder2(IMicroscope microscope, ILiveHistogramSource histogramSource)
            : this(microscope)
        {
            // Going through the property subscribes OnNewLiveHistogram to the source's event.
            LiveHistogramSource = histogramSource;            
        }

        public ILiveHistogramSource LiveHistogramSource
        {
            get
            {
                return _histogramSource;
            }
            set
            {
                // Assigning the same source again does nothing, so the handler is never attached
                // twice.
                if (_histogramSource != value)
                {
                    if (_histogramSource != null)
                    {
                        _histogramSource.NewLiveHistogram -= OnNewLiveHistogram;
                    }

                    _histogramSource = value;

                    if (_histogramSource != null)
                    {
                        _histogramSource.NewLiveHistogram += OnNewLiveHistogram;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the source's thread. It ignores frames until the exposure has settled, then sums
        /// histograms and signals the waiting search once NumHistogramsToAverage have been
        /// gathered.
        /// </summary>
        private void OnNewLiveHistogram(Histogram histogram)
        {
            _lastFrameTime = DateTime.Now;

            //skip the first several frames to let exposure settling occur
            if (_frameCount++ > _settlingFrameCount)
            {
                Histogram total = _curHistogram;
                if (total == null)
                {
                    _curHistogram = histogram;
                }
                else if (_histogramCount < _histogramsToAve)
                {
                    // No copy is made, so the first histogram object received is itself the
                    // accumulator, and the later frames are added into it bin by bin until
                    // enough have been gathered.
                    for (int i = 0; i < 256; i++)
                    {
                        total.Bins[i] += histogram.Bins[i];
                    }
                }

                // The count keeps rising after the handle is set, so each later frame signals
                // again until the search clears the counters.
                if (++_histogramCount >= _histogramsToAve)
                {
                    _frameWaitHandle.Set();
                }
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        public void Dispose()
        {
            if (_histogramSource != null)
            {
                _histogramSource.NewLiveHistogram -= OnNewLiveHistogram;
            }
        }

        #endregion Constructors, initializer and destructor

        #region Class properties

        
        /// <summary>
        /// Changes which Exposure finder algorithm is to be used 
        /// </summary>
        public ExpFinderAlgorithm Algorithm
        {
            get { return _algorithm; }
            set
            {
                if (_algorithm != value)
                {
                    _algorithm = value;
                    NotifyPropertyChanged("Algorithm");
                }
            }
        }

        /// <summary>
        /// This causes the exposure finder to find/sum/average the specified 
        /// number of histograms then make a decision.
        /// </summary>        
        public int NumHistogramsToAverage
        {
            get { return _histogramsToAve;}
            set
            {
                // Zero would make the averaging step divide by zero, so values below one are
                // rejected.
                if (value < 1)
                    throw new ArgumentOutOfRangeException("value", "Must be greater than zero");
                _histogramsToAve = value;
            }
        }

        /// <summary>
        /// This property determines which metric will be used to evaluate
        /// the histograms.
        /// </summary>
        public TargetMetric TargetMetric
        {
            get
            {
                return _targetMetric;
            }
            set
            {
                if (_targetMetric != value)
                {
                    _targetMetric = value;
                    NotifyPropertyChanged("TargetMetric");
                }
            }
        }        

        /// <summary>
        /// Specified the number of bins to examine below 255 for determining
        /// saturated histograms. For example if SaturationBinCount is 5, the histgrams
        /// will be checked for high values in histogram bins 250-255
        /// </summary>
        public int SaturationBinCount
        {
            get { 
                return _saturationBinCount;
            }
            set
            {
                if (_saturationBinCount != value)
                {
                    _saturationBinCount = value;
                    NotifyPropertyChanged("SaturationBinCount");
                }
            }
        }

        /// <summary>
        /// When looking for high values in the histogram bins near 255, this 
        /// value determines the minimum increase from one bin to the next
        /// that counts as saturation. This is what algorithm METRIC.SaturationThreshold uses.
        /// </summary>
        public int SaturationThreshold
        {
            get { return _saturationThreshold; }
            set
            {
                if (_saturationThreshold != value)
                {
                    _saturationThreshold = value;
                    NotifyPropertyChanged("SaturationThreshold");
                }
            }
        }
        /// <summary>
        /// This controls how much allowed area in the histogram is allowed
        /// to be saturated (in bins near 255).  This is what algorithm METRIC.SatruationPercent uses.
        /// </summary>
        public double SaturationPercent
        {
            get { return _saturationPercent; }
            set
            {
                if(_saturationPercent != value)
                {
                    _saturationPercent = value;
                    NotifyPropertyChanged("SaturationPercent");
                }
            }
        }

        /// <summary>
        /// Sets the target value to be used by the ExposureFinder to determine
        /// when to stop adjusting the exposure value.
        /// </summary>
        public int HistogramTarget
        {
            get { return _histogramTarget; }
            set 
            {
                if (_histogramTarget != value)
                {
                    _histogramTarget = value;
                    NotifyPropertyChanged("HistogramTarget");
                }
            }
        }

        /// <summary>
        /// Sets the tolerance value for the boundaries used in the exposure 
        /// adjustment code to be used by the ExposureFinder to stop adjusting
        /// when the difference in the low/high boundary values is less than
        /// the tolerance.
        /// </summary>
        public double SearchTolerance
        {
            get { return _searchTolerance; }
            set
            {
                if (_searchTolerance != value)
                {
                    _searchTolerance = value;
                    NotifyPropertyChanged("SearchTolerance");
                }
            }
        }

        #endregion Class Properties

        #region Public Methods

        /// <summary>
        /// This is the main entry point into the exposure finder. The intialExposure 
        /// will be use as the starting point for the algorithm. The final exposure
        /// value is returned in finalExposure. If the exposure finder fails to converge, 
        /// false is returned.
        /// </summary>
        /// <param name="initialExposure"></param>
        /// <param name="finalExposure"></param>
        /// <returns>False on failure, true otherwise</returns>
        public bool FindExposure(double initialExposure, out double finalExposure)
        {
            if (_algorithm == ExpFinderAlgorithm.Classic)
            {
                return FindExposureClassic(_targetMetric, _saturationBinCount, _saturationThreshold,
                        _saturationPercent,_histogramTarget, initialExposure, out finalExposure);
            }
            else
            {
                // The proportional search starts from the microscope's present exposure, so
                // initialExposure is not used on this path.
                return FindExposurePropCtrl(_histogramTarget, _slope, _searchTolerance, out finalExposure);
            }
        }
        
        private bool FindExposureClassic(TargetMetric targetMetric, int satBinCount, int satThreshold, double satPercent,
                                int histogramTarget, double initialExposure, out double finalExposure)
        {
            // The bounds reset to 0..100, and all bisection results stay inside that range.
            finalExposure = 0;
            _abort = false;
            LowerBound = 0;
            UpperBound = 100;
            
            // GuessStartExposure runs after the bounds reset, so it always works within 0..100.
            // For example, an input of 30 gives min(33, 90) = 33.
            double initExposure = GuessStartExposure(initialExposure);
            Logger.Info("Guessed start exposure = {0:f1}", initExposure);

            _mic.Exposure = initExposure;

            _lastFrameTime = DateTime.Now;
            DateTime startTime = DateTime.Now;

            // Clearing these lets the handler start a new settling and collection cycle for the
            // new exposure.
            _frameCount = 0;
            _histogramCount = 0;
            _curHistogram = null;
            
            while (!_abort)
            {
                // Wait for a new live histogram OR Timeout after 100ms
                if ((_frameWaitHandle.WaitOne(100)) && (_curHistogram != null))
                {
                    Histogram hist = _curHistogram;
                    uint[] bins = hist.Bins;
                    if (_histogramsToAve > 1)
                    {
                        // Average Out the Bins
                        for (int i = 0; i < 256; i++)
                        {
                            // Dividing in place changes the bins of the shared accumulator
                            // histogram. A new Histogram is built afterwards so that Mean and Mode
                            // reflect the averaged bins.
                            bins[i] = (uint)Math.Round((double)bins[i]/ _histogramsToAve);
                        }
                        hist = new Histogram(bins);
                    }
                    bool doneFinding = false;
                    switch (targetMetric)
                    {
                        case TargetMetric.SaturationThreshold:
                            doneFinding = AdjustExposure_Threshold(bins, satBinCount, satThreshold);
                            break;
                        case TargetMetric.SaturationPercent:
                            doneFinding = AdjustExposure_Percent(bins, satBinCount, satPercent);
                            break;
                        case TargetMetric.HistogramMean:
                        case TargetMetric.HistogramMode:
                            doneFinding = AdjustExposure_Histogram(hist, targetMetric, histogramTarget);
                            break;
                    }

                    if (doneFinding)
                    {
                        Logger.Info("FindExposure done, value = {0:f1}", _currentExposure);
                        finalExposure = _currentExposure;
                        return true;
                    }
                    else
                    {
                        // These are cleared only after the step has already set the next exposure,
                        // so frames taken at the old exposure are skipped as settling frames.
                        _frameCount = 0;
                        _histogramCount = 0;
                        _curHistogram = null;
                        _frameWaitHandle.Reset();
                    }
                }
                else
                {
                    // This is the only place timeouts are checked, so it runs only when no usable
                    // histogram was ready. The 10-second limit on silence from the source is
                    // checked before the 60-second overall limit.
                    if ((DateTime.Now - _lastFrameTime).TotalSeconds > 10)
                    {
                        Logger.Warn("Timed out waiting for next live histogram.");

                        return false;
                    }

                    if ((DateTime.Now - startTime).TotalSeconds > 60)
                    {
                        Logger.Warn("FindExposure failed to converge in under 60 seconds. Giving up.");
                        return false;
                    }
                }
            }

            if (_abort)
            {
                Logger.Info("Aborted FindExposure");
            }
            return false;
        }

        /// <summary>
        /// Aborts an in-progress FindExposure call as soon as possible.
        /// </summary>
        public void Abort()
        {
            _abort = true;
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// The current bisection interval, exposed with change notification so it can be shown
        /// live. Only the search sets it.
        /// </summary>
        public double LowerBound
        {
            get { return _lowerBound; }
            private set
            {
                if (_lowerBound != value)
                {
                    _lowerBound = value;
                    NotifyPropertyChanged("LowerBound");
                }
            }
        }

        public double UpperBound
        {
            get { return _upperBound; }
            private set
            {
                if (_upperBound != value)
                {
                    _upperBound = value;
                    NotifyPropertyChanged("UpperBound");
                }
            }
        }

        private int _settlingFrameCount = 10;

        /// <summary>
        /// The number of frames discarded after each exposure change before histograms are
        /// collected.
        /// </summary>
        public int SettlingFrameCount
        {
            get
            {
                return _settlingFrameCount;
            }
            set
            {
                if (_settlingFrameCount != value)
                {
                    _settlingFrameCount = value;
                    NotifyPropertyChanged("SettlingFrameCount");
                }
            }
        }

        #endregion Protected Properties

        #region Proportional Control Related

        private double _slope = 8.5;
        double _currentValue = 0.0;
        double _error = 0.0;
        
        /// <summary>
        /// Divides the error into an exposure step. With the default 8.5, an error of 17 moves the
        /// exposure by +2.0.
        /// </summary>
        public double ProportionalSlope
        {
            get
            {
                return _slope;
            }
            set
            {
                if (_slope != value)
                {
                    _slope = value;
                    NotifyPropertyChanged("ProportionalSlope");
                }
            }
        }

        /// <summary>
        /// This is the histogram value measured in the latest step of the
        /// proportional control alogithm.
        /// </summary>
        public double CurrentValue
        {
            get { return _currentValue; }
            private set
            {
                if (_currentValue != value)
                {
                    _currentValue = value;
                    NotifyPropertyChanged("CurrentValue");
                }
            }
        }

        public double Error
        {
            get { return _error; }
            private set
            {
                if (_error != value)
                {
                    _error = value;
                    NotifyPropertyChanged("Error");
                }
            }
        }
        #endregion

        #region Protected helper Methods

        /// <summary>
        /// Steps 10% from the given exposure toward the farther bound, but never past 10% of the
        /// interval from either end. For example, 95 in 0..100 goes to max(85.5, 10) = 85.5.
        /// </summary>
        double GuessStartExposure(double initialExposure)
        {
            double startExposure;
            if ((_upperBound - initialExposure) > (initialExposure - _lowerBound) )
            {
                // Start toward the _upperBound
                startExposure = Math.Min(initialExposure * 1.1, _lowerBound + 0.9 * (_upperBound - _lowerBound));
            }
            else 
            {
                // Start toward the _lowerBound
                startExposure = Math.Max(initialExposure * 0.9, _lowerBound + 0.1 * (_upperBound - _lowerBound));
            }
            return startExposure;
        }

        #endregion Protected helper Methods

        #region satuation threshold based search stuff

        bool AdjustExposure_Threshold(uint[] bins, int satBinCount, int satThreshold)
        {
            bool isSaturated = IsSaturated_Threshold(bins, satBinCount, satThreshold);
            _currentExposure = SetExposure(isSaturated);

            Logger.Info("lower {0:f1}, upper {1:f1}, current {2:f1}, isSaturated {3}",
                        _lowerBound, _upperBound, _currentExposure, isSaturated);


            // While the lower bound is still 0, no unsaturated exposure has been seen yet, so the
            // search always continues.
            if (_lowerBound == 0 ||
               ((_lowerBound < _currentExposure) && (_currentExposure < _upperBound)
               && (_upperBound - _lowerBound > _searchTolerance)))
            {
                _frameCount = 0;
                // Not Done Yet - Keep adjusting
                return false;
            }
            else
            {
                // Done
                return true;
            }
        }

        public static bool IsSaturated_Threshold(uint[] bins, int saturationBinCount, int saturationThreshold)
        {
            bool result = false;
            // The loop stops at 254 so that bin + 1 never reads past index 255.
            for (int bin = 255 - saturationBinCount; bin < 255; bin++)
            {
                uint nextBin = bins[bin + 1];
                int bin2 = (int)bins[bin];
                // Since the 'nextBin' might be less than the 'currentBin' we must anticipate that we could get negative numbers
                // We Change the uints to ints first before we compute the 'delta change
                if (((int)nextBin - bin2) > saturationThreshold)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }       

        #endregion satuation threshold based search stuff

        #region satuation percent search stuff

        bool AdjustExposure_Percent(uint[] bins, int satBinCount, double satPercent)
        {
            bool isSaturated = IsSaturated_Percent(bins, satBinCount, satPercent);
            // Once the interval has shrunk to 1 or less but the image is still saturated, the
            // bounds widen to -5/+2, kept within 0..100, so the search can move away again.
            if (isSaturated && (_upperBound - _lowerBound) <= 1)
            {
                double tempLower = _lowerBound - 5;
                double tempUpper = _upperBound + 2;
                tempLower = Math.Max(0, tempLower);
                tempUpper = Math.Min(tempUpper, 100);

                LowerBound = tempLower;
                UpperBound = tempUpper;
            }

            _currentExposure = SetExposure(isSaturated);

            Logger.Info("lower {0:f1}, upper {1:f1}, current {2:f1}, isSaturated {3}",
                        _lowerBound, _upperBound, _currentExposure, isSaturated);

            // The search never finishes while the image is saturated, even when the bounds are
            // within tolerance.
            if (Math.Abs(_upperBound - _lowerBound) > _searchTolerance || isSaturated)
            {
                _frameCount = 0;
                // Not Done Yet - Keep adjusting
                return false;
            }
            else
            {
                // Done
                return true;
            }
        }

        /// <summary>
        /// satPercent is a percentage, so 0.5 means 0.5% of the total count. Unlike the threshold
        /// test, the sums here include bin 255.
        /// </summary>
        public static bool IsSaturated_Percent(uint[] bins, int saturationBinCount, double saturationPercent)
        {
            // We must find the total area under the histogram by summing the values of all of the histogram bins
            uint totalAreaUnderHistogram = 0;
            for (int i = 0; i < 256; i++)
            {
                // The totals are unsigned 32-bit values, so the sum wraps around if the counts
                // exceed uint.MaxValue.
                totalAreaUnderHistogram += bins[i];
            }

            uint areaSaturatedInHistogram = 0;
            for (int i = 255 - saturationBinCount; i < 256; i++)
            {
                areaSaturatedInHistogram += bins[i];
            }

            uint maxAreaSaturated = (uint)((saturationPercent * (double)totalAreaUnderHistogram) / 100.0);

            // If the saturated value exceeds saturationPercent of the total area
            // declare the histogram is saturated
            if (areaSaturatedInHistogram > maxAreaSaturated)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// When every bin is empty the result is NaN, because 0.0 / 0.0 is NaN in floating point.
        /// </summary>
        public static double GetSaturationPercent(uint[] bins, int saturationBinCount)
        {
            // We must find the total area under the histogram by summing the values of all of the histogram bins
            uint totalAreaUnderHistogram = 0;
            for (int i = 0; i < 256; i++)
            {
                totalAreaUnderHistogram += bins[i];
            }

            uint areaSaturatedInHistogram = 0;
            for (int i = 255 - saturationBinCount; i < 256; i++)
            {
                areaSaturatedInHistogram += bins[i];
            }

            return ((double)areaSaturatedInHistogram / (double)totalAreaUnderHistogram) * 100;
        }

        #endregion

        #region histogram based search stuff

        bool AdjustExposure_Histogram(Histogram histogram, TargetMetric targetMetric, int targetValue)
        {
            double metricValue;
            if (targetMetric == TargetMetric.HistogramMean)
            {            
                metricValue = histogram.Mean;
            }
            else
            {
                metricValue = histogram.Mode;
            }
            
            // "Saturated" here only means the metric is above the target, which pulls the upper
            // bound down.
            bool isSaturated = (metricValue > targetValue);


            _currentExposure = SetExposure(isSaturated);

            Logger.Info("lower {0:f1}, upper {1:f1}, current {2:f1}, isSaturated {3}",
                        _lowerBound, _upperBound, _currentExposure, isSaturated);

            bool doneFindingExposure = true;

            if ((_upperBound - _lowerBound) > _searchTolerance)
            {
                // If the boundaries differ by more than the search tolerance
                // then keep looking
                doneFindingExposure = false;
            }
            else if (isSaturated)
            {
                // The boundaries are within the search tolerance but the
                // histogram is still above the target so keep looking
                doneFindingExposure = false;
            }

            // The search also stops when the new exposure lands on or outside a bound, even if the
            // tolerance has not been met.
            if ((_lowerBound < _currentExposure) && 
                (_currentExposure < _upperBound) && 
                !doneFindingExposure)
            {
                _frameCount = 0;
                // Not Done Yet - Keep adjusting
                return false;
            }
            else
            {
                // Done
                return true;
            }
        }

        #endregion histogram based search stuff

        #region algorithm common functions

        /// <summary>
        /// Moves the bound on the side given by isSaturated to the present exposure, then bisects.
        /// An exposure of 0 is treated as 100 for the upper bound so that the interval never
        /// becomes empty.
        /// </summary>
        double SetExposure(bool isSaturated)
        {
            double curExposure = _mic.Exposure;

            if (isSaturated)
            {
                double temp = curExposure;
                if (temp <= 0)
                {
                    temp = 100;
                }
                UpperBound = temp;
            }
            else
            {
                LowerBound = curExposure;
            }

            double newExp = (_lowerBound + _upperBound) / 2;
            // When the interval is 1 or less, bisection stops and the exposure is set to 0.1 above
            // the lower bound.
            if (_upperBound - _lowerBound <= 1)
            {
                newExp = _lowerBound + 0.1;
            }

            _mic.Exposure = newExp;            

            return newExp;
        }

        #endregion

        #region Proportional Control Search Stuff

        /// <summary>
        /// This method implements a proportional control search algorithm to find
        /// the exposure value that will give a histogram with the desired 
        /// target value.
        /// </summary>
        /// <param name="targetValue"></param>
        /// <param name="slope"></param>
        /// <param name="searchTolerance"></param>
        /// <param name="finalExposure"></param>
        /// <returns>False on failure, true otherwise</returns>
        private bool FindExposurePropCtrl(int targetValue, double slope, double searchTolerance, out double finalExposure)
        {
            finalExposure = 0;
            DateTime startTime = DateTime.Now;
            _abort = false;
            _lastFrameTime = DateTime.Now;

            _frameCount = 0;
            _curHistogram = null;
            // Clears any signal left from an earlier run so that the first decision uses a fresh
            // histogram.
            _frameWaitHandle.Reset();

            while (!_abort)
            {
                // WaitOne returns TRUE if a new frame is signaled by the wait handle
                if ((_frameWaitHandle.WaitOne(100)) && (_curHistogram != null))
                {
                    //If the histogram being used to set the exposure contains the
                    // a target mode set from a peakfinding picker algorithm,
                    // force the exposure finder to use it
                    if (_curHistogram.Mode_Aux > 0)
                    {
                        CurrentValue = _curHistogram.Mode_Aux;
                    }
                    else
                    {
                        CurrentValue = _curHistogram.Mode;
                    }
                    Error = targetValue - _currentValue;

                    Logger.Info("Current exp: {0:f1}, Current mode: {1:f1}, Error: {2:f1}", 
                        _mic.Exposure, _currentValue, _error);

                    if (Math.Abs(_error) > searchTolerance)
                    {
                        // The 60-second limit is checked only when the error is still out of
                        // tolerance, and in that case the last exposure is still returned.
                        if ((DateTime.Now - startTime).TotalSeconds > 60)
                        {
                            finalExposure = _mic.Exposure;
                            Logger.Info("Failed to converge in under 1 minute.");
                            return false;
                        }
                        double calcValue = _error / slope;
                        // Round the adjustment value to nearest 10th.
                        calcValue = Math.Round(calcValue * 10) / 10;

                        double newValue = (_mic.Exposure + calcValue);

                        newValue = Math.Max(0, newValue);
                        newValue = Math.Min(newValue, 100);
                        
                        _mic.Exposure =  newValue;
                        // Unlike Classic, the histogram count is not cleared here, so the handler
                        // can signal after a single frame once settling is over.
                        _frameCount = 0;
                        _curHistogram = null;
                        _frameWaitHandle.Reset();
                    }
                    else
                    {
                        finalExposure = _mic.Exposure;
                        Logger.Info("FindExposure done, value = {0:f1}", finalExposure);
                        return true;
                    }
                }
                else
                {
                    // Either the histogram was late or the source does not produce a live histogram
                    // bail after 10 seconds
                    if ((DateTime.Now - _lastFrameTime).TotalSeconds > 10)
                    {
                        Logger.Warn("Timed out waiting for next live histogram.");

                        return false;
                    }
                }
            }

            if (_abort)
            {
                Logger.Info("Aborted FindExposure");
            }
            return false;
        }

        #endregion Proportional Control Search Stuff
    }
}
