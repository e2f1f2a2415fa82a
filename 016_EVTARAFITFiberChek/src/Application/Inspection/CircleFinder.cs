/*
 * Locates the fiber's circular end face in a microscope frame through a native processing context,
 * and reports its center, radius and micrometers per pixel. The property setters copy their values
 * into the shared analysis control that every native search receives, and a lock guards that
 * control, the approximate scale and the last-result state. FindCircle tries only the approximate
 * scale, while FindCircleInRange falls back to sweeping a range of scales and choosing a consensus
 * circle. The context is created in the constructor and released by Dispose, after which every
 * search returns null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// Not thread safe.
    /// </summary>
    public class CircleFinder : ICircleFinder, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Handle to the native processing context; zero means it has been released, and
        /// FindCirclePrivate then returns null without calling native code.
        /// </summary>
        private uint _procContext;
        private SCFDeviceType _microscopeType;
        /// <summary>
        /// Starts at -1, outside the named fiber types, so the constructor's FiberType assignment
        /// passes the setter's change check and writes FiberKind into the control.
        /// </summary>
        private FiberType _fiberType = (FiberType)(-1);
        /// <summary>
        /// Analysis settings handed to FindHole on every search; the MicroscopeType, FiberType,
        /// Sensitivity and CladdingDiameterUM setters write into it under the lock.
        /// </summary>
        private ANALYSIS_CONTROL _control;
        private double _sensitivity;
        private double _approxUMPP = 1.0;
        /// <summary>
        /// Bounds of the scale sweep in FindCircleInRange, stepped by 0.05; with these defaults
        /// about 39 scales from 0.1 up to about 2.0 are tried.
        /// </summary>
        private double _minUmpp = 0.1;
        private double _maxUmpp = 2.0;
        private double _claddingDiamUM;

        private object _lock = new object();

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public CircleFinder()
        {
            // The context is sized for a 640 by 480 frame, 307,200 pixels.
            _procContext = CLibEvaluationAPI.NewProcContext(640 * 480);
            _control = new ANALYSIS_CONTROL();
            // Defaults go through the setters rather than the fields so that the analysis control
            // is filled in along with them.
            Sensitivity = 0.5;
            CladdingDiameterUM = 125;
            FiberType = FiberType.Singlemode;
            MicroscopeType = SCFDeviceType.SMART_CLASS_SCOPE;
        }

        public void Dispose()
        {
            // The zero check makes a second Dispose do nothing.
            if (_procContext != 0)
            {
                CLibEvaluationAPI.ReleaseProcContext(_procContext);
                _procContext = 0;
            }
        }

        public SCFDeviceType MicroscopeType
        {
            get
            {
                return _microscopeType;
            }
            set
            {
                if (_microscopeType != value)
                {
                    lock (_lock)
                    {
                        _microscopeType = value;
                        // Several device types share one code in the control; any type not listed
                        // gets 1.
                        switch (_microscopeType)
                        {
                            case SCFDeviceType.SMART_CLASS_SCOPE:
                            case SCFDeviceType.SMART_CLASS_FIELD_VIEW_PRO:
                            case SCFDeviceType.SMART_CLASS_FLAGSHIP_M220:
                                _control.MicroscopeType = 2;
                                break;
                            case SCFDeviceType.DIGITAL_SMART_CLASS_SCOPE:
                            case SCFDeviceType.DIGITAL_SMART_CLASS_FIELD_VIEW_PRO:
                                _control.MicroscopeType = 4;
                                break;
                            case SCFDeviceType.SMART_CLASS_SCOPE_100X:
                            case SCFDeviceType.SMART_CLASS_FIELD_VIEW_PRO_100X:
                                _control.MicroscopeType = 8;
                                break;
                            case SCFDeviceType.SMART_CLASS_SCOPE_400X:
                            case SCFDeviceType.SMART_CLASS_FIELD_VIEW_PRO_400X:
                                _control.MicroscopeType = 16;
                                break;
                            default:
                                _control.MicroscopeType = 1;
                                break;
                        }
                    }
                    NotifyPropertyChanged("MicroscopeType");
                }
            }
        }

        public FiberType FiberType
        {
            get
            {
                return _fiberType;
            }
            set
            {
                if (_fiberType != value)
                {
                    lock (_lock)
                    {
                        _fiberType = value;                       
                        _control.FiberKind = (int)CLibSupport.ConvertFiberTypeToFiberKind(_fiberType);
                    }
                    NotifyPropertyChanged("FiberType");
                }        
            }
        }

        public double ApproximateUMPP
        {
            get
            {
                return _approxUMPP;
            }
            set
            {
                if (_approxUMPP != value)
                {
                    lock (_lock)
                    {
                        _approxUMPP = value;
                    }

                    NotifyPropertyChanged("ApproximateUMPP");
                }
            }
        }

        public double MinimumUMPP 
        {
            get
            {
                return _minUmpp;
            }
            set
            {
                if (_minUmpp != value)
                {
                    _minUmpp = value;
                    NotifyPropertyChanged("MinimumUMPP");
                }
            }
        }

        public double MaximumUMPP
        {
            get
            {
                return _maxUmpp;
            }
            set
            {
                if (_maxUmpp != value)
                {
                    _maxUmpp = value;
                    NotifyPropertyChanged("MaximumUMPP");
                }
            }
        }

        public double Sensitivity
        {
            get
            {
                return _sensitivity;
            }
            set
            {
                if (_sensitivity != value)
                {
                    lock (_lock)
                    {
                        _sensitivity = value;
                        // One value drives all three sensitivities, narrowed to float for the
                        // native structure.
                        _control.ChipSensitivity = _control.DirtSensitivity = _control.FerruleSensitivity = (float)value;
                    }

                    NotifyPropertyChanged("Sensitivity");
                }
            }
        }

        public double CladdingDiameterUM
        {
            get
            {
                return _claddingDiamUM;
            }
            set
            {
                if (_claddingDiamUM != value)
                {
                    lock (_lock)
                    {
                        _claddingDiamUM = value;
                        _control.CladdingDiamUM = (float)_claddingDiamUM;
                    }

                    NotifyPropertyChanged("CladdingDiameterUM");
                }
            }
        }

        public FiberCircle FindCircle(MicroscopeFrameData frame)            
        {
            FiberCircle retVal;
            lock (_lock)
            {
                retVal = FindCirclePrivate(frame, _approxUMPP);

                // A failed search keeps the previous hit in LastKnownLocation while
                // LastFindSucceeded turns false.
                if (retVal != null)
                {
                    LastKnownLocation = retVal;
                }

                LastFindSucceeded = retVal != null;
            }

            return retVal;
        }

        public FiberCircle FindCircleInRange(MicroscopeFrameData frame)            
        {
            FiberCircle retVal;
            lock (_lock)
            {
                // The approximate scale is tried first; a hit returns at once, skipping the sweep,
                // and the lock is still released on return.
                retVal = FindCirclePrivate(frame, _approxUMPP);
                if (retVal != null)
                {
                    LastKnownLocation = retVal;
                    LastFindSucceeded = true;
                    return retVal;
                }

                List<FiberCircle> foundCircles = new List<FiberCircle>();

                // Each scale that yields a circle is kept, so the sweep costs one native search
                // per 0.05 step between the bounds.
                for (double umpp = _minUmpp; umpp <= _maxUmpp; umpp += 0.05)
                {
                    FiberCircle circle = FindCirclePrivate(frame, umpp);
                    if (circle != null)
                    {
                        foundCircles.Add(circle);
                    }
                }

                // No hits at all give a null result here.
                retVal = PickBestCircle(foundCircles);
                if (retVal != null)
                {
                    LastKnownLocation = retVal;
                }

                LastFindSucceeded = retVal != null;
            }
            return retVal;
        }

        public FiberCircle LastKnownLocation { get; private set; }
        public bool LastFindSucceeded { get; private set; }

        #region Private helpers

        private FiberCircle FindCirclePrivate(MicroscopeFrameData frame, double umpp)
        {
            if (_procContext == 0) { return null; }

            ANALYSIS_RESULTS result = new ANALYSIS_RESULTS();
            // The scale is multiplied by 1000 for the image header, so 0.5 becomes 500.
            IMAGE image = new IMAGE((uint)frame.Width, (uint)frame.Height, (float)(umpp * 1000), 0);
            image.Data = frame.ImageBytes;
            try
            {
                CLibEvaluationAPI.LoadInputImage(_procContext, ref image, image.Data);
                // Only a positive FindHole return counts as a found circle; zero or a negative
                // value falls through to null.
                if (CLibEvaluationAPI.FindHole(_procContext, _control, out result) > 0)
                {
                    // The radius is half the reported diameter, and the scale is the configured
                    // cladding diameter over the measured one, for example 125 / 250 pixels = 0.5
                    // micrometers per pixel.
                    return new FiberCircle(result.XCenterPix, result.YCenterPix, (0.5 * result.FiberDiameterPix),
                        frame.Width, frame.Height)
                    {
                        UMPerPixel = CladdingDiameterUM / result.FiberDiameterPix
                    };
                }
            }
            catch (AccessViolationException)
            {
                // Core dll may sometimes throw this error
            }
            return null;
        }

        /// <summary>
        /// Averages all found centers and returns the circle nearest that centroid, so outlying
        /// detections lose. Example: centers (100,100), (102,100) and (130,100) give a mean of
        /// about (110.7,100) and squared distances of about 113.8, 75.1 and 373.8, so (102,100)
        /// wins. An empty list gives a NaN mean, but OrderBy has nothing to sort and FirstOrDefault
        /// returns null.
        /// </summary>
        private FiberCircle PickBestCircle(IList<FiberCircle> foundCircles)
        {
            double XSum = 0;
            double YSum = 0;
            for (int i = 0; i < foundCircles.Count; i++)
            {
                XSum += foundCircles[i].XCenter;
                YSum += foundCircles[i].YCenter;
            }

            double Xmean = XSum / foundCircles.Count;
            double Ymean = YSum / foundCircles.Count;

            return foundCircles.OrderBy(c => GetDSquared(c, Xmean, Ymean)).FirstOrDefault();
        }

        /// <summary>
        /// Squared distance ranks circles the same as true distance, so no square root is needed
        /// for ordering.
        /// </summary>
        private static double GetDSquared(FiberCircle c, double x, double y)
        {
            double dx = x - c.XCenter;
            double dy = y - c.YCenter;
            return (dx * dx) + (dy * dy);
        }

        #endregion
    }
}
