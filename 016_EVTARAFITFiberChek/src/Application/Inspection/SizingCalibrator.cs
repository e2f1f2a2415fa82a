/*
 * Calibrates image scale in microns per pixel from a captured fiber endface. CaptureAndCompute
 * grabs a frame, finds the fiber circle and takes its scale, then places four lines on the
 * circle's bounding box, clamped to the frame. When a line is moved through its setter, the scale
 * is recomputed as the circle finder's cladding diameter divided by the mean of the horizontal and
 * vertical line spans. SnapToEstimate restores the circle's scale and lines.
 */
namespace EVTARA.FIT.FiberChek.Application.Inspection
   {
   #region Using Directives

   using System;
   using System.ComponentModel;

   using EVTARA.FIT.DotNetCommons;
   using EVTARA.FIT.FiberChek.Graphix;
   using EVTARA.FIT.FiberChek.Microscopes;

   #endregion // Using Directives

   public class SizingCalibrator : ISizingCalibrator, INotifyPropertyChanged
      {
      private static readonly EVTARA.FIT.Logging.ILogger Logger = EVTARA.FIT.Logging.LoggingService.GetLogger(typeof(SizingCalibrator));
      public event PropertyChangedEventHandler PropertyChanged;
      private void NotifyPropertyChanged(String propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      public SizingCalibrator(IMicroscope microscope, ICircleFinder circleFinder)
      {
         _microscope = microscope;
         _circleFinder = circleFinder;
      }

      public ICircleFinder CircleFinder
      {
         get
         {
            return _circleFinder;
         }
      }

      #region Properties

      public Double MicronsPerPixel
      {
         get
         {
            return _umpp;
         }
         private set
         {
            if (_umpp != value)
            {
               _umpp = value;
               NotifyPropertyChanged("MicronsPerPixel");
            }
         }
      }

      public Double LeftLinePx
      {
         get
         {
            return _leftLinePx;
         }
         set
         {
            if (_leftLinePx != value)
            {
               _leftLinePx = value;
               NotifyPropertyChanged("LeftLinePx");

               UpdateUmppFromLines();
            }
         }
      }

      public Double RightLinePx
      {
         get
         {
            return _rightLinePx;
         }
         set
         {
            if (_rightLinePx != value)
            {
               _rightLinePx = value;
               NotifyPropertyChanged("RightLinePx");

               UpdateUmppFromLines();
            }
         }
      }

      public Double TopLinePx
      {
         get
         {
            return _topLinePx;
         }
         set
         {
            if (_topLinePx != value)
            {
               _topLinePx = value;
               NotifyPropertyChanged("TopLinePx");

               UpdateUmppFromLines();
            }
         }
      }

      public Double BottomLinePx
      {
         get
         {
            return _bottomLinePx;
         }
         set
         {
            if (_bottomLinePx != value)
            {
               _bottomLinePx = value;
               NotifyPropertyChanged("BottomLinePx");

               UpdateUmppFromLines();
            }
         }
      }

      public MicroscopeFrameData CapturedImage
      {
         get
         {
            return _capturedImage;
         }
         private set
         {
            if (_capturedImage != value)
            {
               _capturedImage = value;
               NotifyPropertyChanged("CapturedImage");
            }
         }
      }

      public FiberCircle FiberCircle
      {
         get
         {
            return _fiberCircle;
         }
      }
      #endregion // Properties



      /// <summary>
      /// Returns true only when a circle was found. A null frame clears the circle and sets
      /// CapturedImage to null. When there is a frame but no circle, the frame is still published
      /// while the scale and lines keep their old values.
      /// </summary>
      public Boolean CaptureAndCompute()
      {
         MicroscopeFrameData frame = _microscope.Capture();

         if (frame != null)
         {
            DateTime startTime = DateTime.Now;
            _fiberCircle = _circleFinder.FindCircleInRange(frame);
            // Timing is only logged, using wall-clock DateTime.Now.
            Logger.DebugFormat("FindCircle elapsed time: {0:f1} ms", (DateTime.Now - startTime).TotalMilliseconds); 
            frame.Metadata.FiberCircle = _fiberCircle;
            if (_fiberCircle != null)
            {
               frame.Metadata.MicronsPerPixel = _fiberCircle.UMPerPixel;
            }
         }
         else
         {
            _fiberCircle = null;
         }

         // The circle is stored before this notification, so handlers of CapturedImage see the
         // matching FiberCircle.
         CapturedImage = frame;

         if (_fiberCircle != null)
         {
            MicronsPerPixel = _fiberCircle.UMPerPixel;
            UpdateLinesFromUmpp();
         }

         return (_fiberCircle != null);
      }

      /// <summary>
      /// Undoes manual line edits by going back to the last found circle; does nothing before a
      /// successful capture.
      /// </summary>
      public void SnapToEstimate()
      {
         if (_fiberCircle != null)
         {
            MicronsPerPixel = _fiberCircle.UMPerPixel;
            UpdateLinesFromUmpp();
         }
      }



      /// <summary>
      /// Fields are written directly rather than through the setters, so UpdateUmppFromLines does
      /// not run and the scale stays the circle's own. Notifications are raised once all four lines
      /// are set. For example, XCenter 30 and Radius 50 in a 640-wide frame give left −20, clamped
      /// to 0, and right 80.
      /// </summary>
      private void UpdateLinesFromUmpp()
      {
         if (_fiberCircle != null)
         {
            _leftLinePx = _fiberCircle.XCenter - _fiberCircle.Radius;
            _rightLinePx = _fiberCircle.XCenter + _fiberCircle.Radius;
            _topLinePx = _fiberCircle.YCenter - _fiberCircle.Radius;
            _bottomLinePx = _fiberCircle.YCenter + _fiberCircle.Radius;

            _leftLinePx = Math.Max(0, _leftLinePx);
            _leftLinePx = Math.Min(_leftLinePx, _fiberCircle.FrameWidth);
            _rightLinePx = Math.Max(0, _rightLinePx);
            _rightLinePx = Math.Min(_rightLinePx, _fiberCircle.FrameWidth);
            _topLinePx = Math.Max(0, _topLinePx);
            _topLinePx = Math.Min(_topLinePx, _fiberCircle.FrameHeight);
            _bottomLinePx = Math.Max(0, _bottomLinePx);
            _bottomLinePx = Math.Min(_bottomLinePx, _fiberCircle.FrameHeight);

            NotifyPropertyChanged("LeftLinePx");
            NotifyPropertyChanged("RightLinePx");
            NotifyPropertyChanged("TopLinePx");
            NotifyPropertyChanged("BottomLinePx");
         }
      }

      /// <summary>
      /// Abs makes line order irrelevant. For example, left 100, right 300, top 120 and bottom 300
      /// give spans 200 and 180, with mean 190; a cladding diameter of 125 µm then yields about
      /// 0.658 µm per pixel. A zero mean leaves the scale unchanged.
      /// </summary>
      private void UpdateUmppFromLines()
      {
         Double xDiameterPx = Math.Abs(_rightLinePx - _leftLinePx);
         Double yDiameterPx = Math.Abs(_bottomLinePx - _topLinePx);
         Double avgDiameterPx = 0.5 * (xDiameterPx + yDiameterPx);

         if (avgDiameterPx != 0)
         {
            Double umpp = _circleFinder.CladdingDiameterUM / avgDiameterPx;
            MicronsPerPixel = umpp;
         }
      }


      // Data-members
      private IMicroscope _microscope;
      private ICircleFinder _circleFinder;
      // Results of last capture-and-compute
      private FiberCircle _fiberCircle;
      private Double _umpp;
      /// <summary>
      /// Line positions in pixels, in frame coordinates.
      /// </summary>
      private Double _leftLinePx, _rightLinePx, _topLinePx, _bottomLinePx;
      private MicroscopeFrameData _capturedImage;
      }
   }
