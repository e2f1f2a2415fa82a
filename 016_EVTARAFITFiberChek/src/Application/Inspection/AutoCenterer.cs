/*
 * Keeps the fiber centered in the live image by panning the microscope on each timer tick when the
 * last found circle sits too far from the frame center. The constructor reads the current video
 * resolution to set the frame half-size and the squared tolerance, and reads them again whenever
 * the microscope reports a VideoResolution change. Polling runs only while IsEnabled is true,
 * because the timer starts disabled and the flag drives its Enabled state. Each tick reads the
 * circle finder's last result and, if it passes the guards and lies outside the tolerance, writes
 * new PanX and PanY values. Dispose stops the timer and unsubscribes from the microscope.
 */
using System;
using System.ComponentModel;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Graphix;
using System.Timers;

namespace EVTARA.FIT.FiberChek.Application.Inspection
{
    /// <summary>
    /// Implements tasks and state associated with autocentering
    /// </summary>
    public class AutoCenterer : IAutoCenterer, IDisposable
    {
        IMicroscope _microscope;
        ICircleFinder _circleFinder;
        DolphinDeviceHost _devHost;
        bool _isEnabled;
        Timer _pollTimer;
        int _toleranceRadiusPx = 4;
        int _halfWidth = 320;
        int _halfHeight = 320;
        /// <summary>
        /// Compared against the squared pixel distance, so no square root is needed. In Normal
        /// resolution it is the radius squared divided by four; a 4 px radius gives 16 in the other
        /// resolution and 4 in Normal.
        /// </summary>
        int _radiusSquared = 16;     //internal calculated representation for last known tolerance radius

        public AutoCenterer(IMicroscope microscope, ICircleFinder circleFinder)
        {
            _microscope = microscope;
            _circleFinder = circleFinder;
            // The cast throws unless the microscope is an SCFMicroscope.
            _devHost = ((SCFMicroscope)microscope).DolphinDevHost;
            // The interval defaults to 1000 ms. A new System.Timers.Timer starts disabled, and
            // with no synchronizing object set it raises Elapsed on a thread-pool thread.
            _pollTimer = new Timer(1000);
            _pollTimer.Elapsed += new System.Timers.ElapsedEventHandler(pollTimer_Elapsed);
            // Called before subscribing, so the half-size and tolerance match the resolution at
            // construction.
            OnResolutionChanged();
            _microscope.PropertyChanged += new PropertyChangedEventHandler(microscope_PropertyChanged);
        }

        public IMicroscope Microscope { get { return _microscope; } }

        public ICircleFinder CircleFinder { get { return _circleFinder; } }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    _pollTimer.Enabled = value;
                }
            }
        }

        public int UpdateIntervalMS
        {
            get { return (int)_pollTimer.Interval; }
            set { _pollTimer.Interval = (double)value; }
        }

        public int ToleranceRadiusPx
        {
            get { return _toleranceRadiusPx; }
            set
            {
                if (_toleranceRadiusPx != value)
                {
                    _toleranceRadiusPx = value;
                    // Recomputed here and again in OnResolutionChanged, so the squared tolerance
                    // always follows both the radius and the current resolution.
                    _radiusSquared = (value * value);
                    if (_microscope.VideoResolution == VideoResolution.Normal)
                    {
                        _radiusSquared /= 4;
                    }
                }
            }
        }

        void microscope_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "VideoResolution")
            {
                OnResolutionChanged();
            }
        }

        void OnResolutionChanged()
        {
            if (_microscope.VideoResolution == VideoResolution.Normal)
            {
                _halfWidth = 160;
                _halfHeight = 120;
                _radiusSquared = (_toleranceRadiusPx * _toleranceRadiusPx) / 4;
            }
            else
            {
                _halfWidth = 320;
                _halfHeight = 240;
                _radiusSquared = (_toleranceRadiusPx * _toleranceRadiusPx);
            }
        }

        /// <summary>
        /// Skips the tick if there is no last location, the last find failed, magnification is X1,
        /// or the video is not live.
        /// </summary>
        void pollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_circleFinder.LastKnownLocation == null)
            {
                return;
            }
            if (_circleFinder.LastFindSucceeded == false)
            {
                return;
            }
            if (_microscope.Magnification == MagnificationType.X1)
            {
                return;
            }
            if (_microscope.VideoState != VideoState.LiveImage)
            {
                return;
            }

            FiberCircle lastKnown = _circleFinder.LastKnownLocation;
            double deltaX = (lastKnown.XCenter - _halfWidth);
            double deltaY = (lastKnown.YCenter - _halfHeight);
            double distSquared = deltaX * deltaX + deltaY * deltaY;
            // Inside the tolerance there is no pan. In Normal resolution with a 4 px radius the
            // center is (160,120): a fiber at (161,121) gives 2, which is within 4, while a fiber
            // at (163,120) gives 9 and pans.
            if (distSquared <= _radiusSquared)
            {
                return;
            }

            double xProp = (lastKnown.XCenter / lastKnown.FrameWidth);
            double yProp = (lastKnown.YCenter / lastKnown.FrameHeight);

            int xPan = _microscope.PanX;
            int yPan = _microscope.PanY;

            // The fiber's position as a fraction of its frame is mapped onto a 320 by 240 span and
            // offset by half that span, so a centered fiber leaves the pan unchanged. With xProp
            // 0.75, the new X pan is PanX + 80.
            double newXPan = ((320d * xProp) + xPan - 160d);
            double newYPan = ((240d * yProp) + yPan - 120d);

            _microscope.PanX = (int)Math.Round(newXPan);
            _microscope.PanY = (int)Math.Round(newYPan);
        }

        /// <summary>
        /// After this the timer field is null, so IsEnabled and UpdateIntervalMS must not be used.
        /// </summary>
        public void Dispose()
        {
            if (_pollTimer != null)
            {
                _pollTimer.Stop();
                _pollTimer.Dispose();
                _pollTimer = null;
            }

            _microscope.PropertyChanged -= new PropertyChangedEventHandler(microscope_PropertyChanged);
        }
    }
}
