/*
 * Turns raw microscope video frames into processed frames and live histograms for lighting
 * calibration. The constructor subscribes to the microscope's raw-frame event and registers this
 * object as the exposure finder's live histogram source; Dispose removes the subscription. Each
 * arriving frame is kept as LastLiveFrameRaw and wakes any caller of WaitForNextLiveFrame. Only
 * while IsLiveProcessingEnabled is true is the frame also processed: circle finding, bin
 * computation over the circle finder's last known location, and the optional histogram processor.
 * The result is then raised through NewVideoFrameProcessed and NewLiveHistogram.
 */
namespace EVTARA.FIT.FiberChek.Application.Inspection
   {
   #region Using Directives

   using System;
   using System.ComponentModel;
   using System.Threading;
   using EVTARA.FIT.FiberChek.Graphix;
   using EVTARA.FIT.FiberChek.Microscopes;

   #endregion // Using Directives

   public class LightingCalibrator2 : ILightingCalibrator, ILiveHistogramSource, IDisposable, INotifyPropertyChanged
      {
      // Microscope we're controlling
      // Circle-finder is get/set at runtime
      // Threshold-finder is get/set at runtime
      // Histogram-calculator is get/set at runtime
      private IMicroscope _microscope;
      private ICircleFinder _circleFinder;
      private IExposureFinder _exposureFinder;
      private IHistogramCalculator _histogramCalc;
      private IHistogramProcessor _histogramProc;

      #region PropertyChanged notification

      /// <summary>
      /// Occurs when a property value changes.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;
      private void NotifyPropertyChanged(String propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      #endregion // PropertyChanged notification

      /// <summary>
      /// Passes a null processor, which means histograms are used as computed; the cast selects the
      /// five-argument overload.
      /// </summary>
      public LightingCalibrator2(IMicroscope microscope, ICircleFinder circleFinder, IHistogramCalculator histogramCalc, IExposureFinder exposureFinder) : 
         this(microscope, circleFinder, histogramCalc, (IHistogramProcessor)null, exposureFinder)
      {
      }

      public LightingCalibrator2(IMicroscope microscope, ICircleFinder circleFinder, IHistogramCalculator histogramCalc, IHistogramProcessor histogramProc, IExposureFinder exposureFinder)
      {
         _microscope = microscope;
         // From here on, frames arrive on whatever thread raises the microscope event. Every
         // handler and event below runs on that thread.
         _microscope.NewVideoFrameRaw += OnNewVideoFrameRaw;
         _circleFinder = circleFinder;
         _histogramCalc = histogramCalc;
         _histogramProc = histogramProc;
         _exposureFinder = exposureFinder;
         _exposureFinder.LiveHistogramSource = this;
         // Starts unsignaled; OnNewVideoFrameRaw sets it for each frame.
         _liveFrameWait = new ManualResetEvent(false);
      }

      public IMicroscope Microscope
      {
         get
         {
            return _microscope;
         }
      }

      public ICircleFinder CircleFinder
      {
         get
         {
            return _circleFinder;
         }
      }

      public IHistogramCalculator HistogramCalculator
      {
         get
         {
            return _histogramCalc;
         }
      }

      public IHistogramProcessor HistogramProcessor
      {
         get
         {
            return _histogramProc;
         }
      }

      public IExposureFinder ExposureFinder
      {
         get
         {
            return _exposureFinder;
         }
      }

      public event Action<MicroscopeFrameData> NewVideoFrameProcessed;

      public event Action<Histogram> NewLiveHistogram;

      public void Dispose()
      {
         _microscope.NewVideoFrameRaw -= OnNewVideoFrameRaw;
      }

      private void OnNewVideoFrameRaw(MicroscopeFrameData frame)
      {
         // Clone the image bytes to keep a snapshot
         _lastLiveFrameRaw = frame;
         // _lastLiveFrameRaw is the same object as frame. Its ImageBytes is swapped for a copy of
         // the array it arrived with, and the processing below uses that copy.
         _lastLiveFrameRaw.ImageBytes = (byte[])frame.ImageBytes.Clone();
         // Signaled before the enabled check, so waiters are released even when live processing is
         // off.
         _liveFrameWait.Set();

         if (!_isLiveProcessingEnabled)
            return;

         // Process this frame
         FiberCircle circle = _circleFinder.FindCircle(frame);
         frame.Metadata.FiberCircle = circle;
         // Bins are counted over the region from LastKnownLocation, read after FindCircle has run
         // on this frame.
         frame.RawBins = _histogramCalc.ComputeBins(frame.ImageBytes, frame.Width,
            frame.Height, _circleFinder.LastKnownLocation);

         Histogram hist = new Histogram(frame.RawBins);
         if (_histogramProc != null)
         {
            hist = _histogramProc.ProcessHistogram(hist);
         }

         frame.Histogram = hist;

         // Send this frame out to the world
         if (NewVideoFrameProcessed != null)
         {
            NewVideoFrameProcessed(frame);
         }
         if (NewLiveHistogram != null)
         {
            NewLiveHistogram(frame.Histogram);
         }
      }


      #region Properties

      /// <summary>
      /// Gets true if live video-frame processing is enabled.
      /// </summary>
      public Boolean IsLiveProcessingEnabled
      {
         get
         {
            return _isLiveProcessingEnabled;
         }
         set
         {
            if (_isLiveProcessingEnabled != value)
            {
               _isLiveProcessingEnabled = value;
               NotifyPropertyChanged("IsLiveProcessingEnabled");
            }
         }
      }
      private Boolean _isLiveProcessingEnabled;

      /// <summary>
      /// Gets the last-captured live frame (raw).
      /// </summary>
      public MicroscopeFrameData LastLiveFrameRaw
      {
         get
         {
            return _lastLiveFrameRaw;
         }
      }
      private MicroscopeFrameData _lastLiveFrameRaw;

      #endregion // Properties

      /// <summary>
      /// Resets first, so only a frame arriving after this call counts. Returns true if one arrives
      /// within timeout milliseconds and false otherwise; Timeout.Infinite waits indefinitely.
      /// </summary>
      public Boolean WaitForNextLiveFrame(Int32 timeout)
      {
         _liveFrameWait.Reset();
         return _liveFrameWait.WaitOne(timeout);
      }

      // Used for threaded processing
      private ManualResetEvent _liveFrameWait;
      }
   }
