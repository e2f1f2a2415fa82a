/*
 * Holds a live and a still microscope view and shows one of them at a time as its protected child,
 * switching when IsLive changes. Callers set the video source and live controls here, and they are
 * passed through to the live view; the image-captured event is passed to the still view. A
 * notifier on the microscope selector watches magnification, video state, calibration and profile.
 * On any change it recomputes a centration limit, then draws it as a red circle over the live view
 * or removes it. Dispose detaches the notifier handler and clears the live view's video source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using EVTARA.FIT.Applications.Utils;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Logging;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.UI.CustomControls;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.UI.FiberView
{
    /// <summary>
    /// This composite class contains a single microscope view and controls, and manages the switching between
    /// Still and Live modes.
    /// </summary>
    public class MicroscopeView : ProtectedContentControl, INotifyPropertyChanged, IMicroscopeView, IDisposable
    {
        LiveMicroscopeView _liveView;
        StillMicroscopeView _stillView;
        bool _isLive;
        ILogger Logger;
        IMPCSelector _mpcSelector;
        PropertyChangeNotifier _magChangeNotify;
        PropertyChangeNotifier _cxnTypeNotify;
        OverlayView _centrationOverlayView;
        /// <summary>
        /// Circle radius as a fraction of live frame width; null while no limit circle is shown.
        /// </summary>
        double? _centLimitRadius;

        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public MicroscopeView(ILoggerFactory loggerFactory, IEventScope eventSvc, IMPCSelector mpcSelector)
        {
            ReferenceCounter.AddReference(this);

            Logger = loggerFactory.CreateLogger("MicroscopeView");

            _liveView = new LiveMicroscopeView();
            _stillView = new StillMicroscopeView();

            // Starts in live mode, so _isLive is set to match the child shown first.
            ProtectedChild = _liveView;
            _isLive = true;

            // The event is handed straight to the still view through the ImageCapturedEvent
            // property, which keeps no copy of its own.
            ImageCapturedEvent = eventSvc.GetEvent<FCProImage>(EventIDs.Window.ImageCaptured);

            _mpcSelector = mpcSelector;

            if (_mpcSelector != null)
            {
                // One notifier watches four property paths on the selector; a change to any of
                // them recomputes the overlay.
                _magChangeNotify = new PropertyChangeNotifier(_mpcSelector, "SelectedMicroscope.Magnification");
                _magChangeNotify.AddPropertyPath("SelectedMicroscope.VideoState");
                _magChangeNotify.AddPropertyPath("SelectedCalibration");
                _magChangeNotify.AddPropertyPath("SelectedProfile");
                _magChangeNotify.PropertyChanged += magChangeNotify_Changed;
            }
        }

        void mpcSelector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void magChangeNotify_Changed(string propertyPath, object value)
        {
            UpdateCentrationLimitOverlay();
        }

        #region Public Properties

        /// <summary>
        /// The Unity container can fill this property after construction; the value is held only by
        /// the live view.
        /// </summary>
        [Microsoft.Practices.Unity.Dependency]
        public IVideoSource VideoSource
        {
            get { return _liveView.VideoSource; }
            set { _liveView.VideoSource = value; }
        }

        public IEvent<FCProImage> ImageCapturedEvent
        {
            get { return _stillView.ImageCapturedEvent; }
            set { _stillView.ImageCapturedEvent = value; }
        }

        [Microsoft.Practices.Unity.Dependency]
        public ILiveMicroscopeControls MicroscopeControls
        {
            get { return _liveView.MicroscopeControls; }
            set { _liveView.MicroscopeControls = value; }
        }

        public bool IsLive
        {
            get { return _isLive; }
            set
            {
                if (_isLive != value)
                {
                    _isLive = value;

                    // Dispatcher.Invoke blocks until the child is swapped on the UI thread, so the
                    // change notification below fires after the new view is in place.
                    Dispatcher.Invoke(new Action<bool>(isLive =>
                        {
                            if (isLive)
                    {
                        ProtectedChild = _liveView;
                    }
                    else
                    {
                        ProtectedChild = _stillView;
                    }
                        }), _isLive);

                    NotifyPropertyChanged("IsLive");
                }
            }
        }

        public Size ImageActualSize
        {
            get
            {
                // Live size comes from the live image's rendered width and height; still size
                // comes from the still view.
                if (_isLive)
                {
                    return new Size(_liveView.LiveImageActualWidth, _liveView.LiveImageActualHeight);
                }
                else
                    return _stillView.ImageActualViewSize;
            }
        }

        internal StillMicroscopeView StillView { get { return _stillView; } }
        internal LiveMicroscopeView LiveView { get { return _liveView; } }

        #endregion Public Properties

        #region IDisposable Members

        public void Dispose()
        {
            if (_mpcSelector != null)
            {
                _mpcSelector.PropertyChanged -= mpcSelector_PropertyChanged;
            }

            if (_magChangeNotify != null)
            {
                _magChangeNotify.PropertyChanged -= magChangeNotify_Changed;
            }

            if (_liveView != null)
            {
                _liveView.VideoSource = null;
            }
        }

        #endregion IDisposable Members

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new CustomElementAutomationPeer(this);
        }

        void UpdateCentrationLimitOverlay()
        {
            double? radius = null;
            // general idea: come up with a radial value, relative to overall microscope live image width
            // and where it's safe to overlay (ie not transparent), in the center of the image.
            if (_mpcSelector != null)
            {
                var scfMpc = _mpcSelector.SelectedMicroscope as SCFMicroscope;
                // The limit is drawn only for an SCF microscope at 50x, in live video, that
                // supports and is set to show centering limits, with a minimum centration above
                // zero; a null minimum counts as zero.
                if (scfMpc != null && scfMpc.Magnification == MagnificationType._50x
                    && scfMpc.VideoState == VideoState.Live
                    && scfMpc.SupportsCentrationLimits
                    && scfMpc.ShowCenteringLimit == true
                    && (scfMpc.MinCentrationUM ?? 0) > 0)
                {
                    // Half the cladding diameter plus the minimum centration, divided by twice the
                    // microns per pixel, then divided by the frame width. For example, cladding
                    // 125, minimum 5 and 0.5 microns per pixel give (62.5 + 5) / 1.0 = 67.5; a
                    // 640-wide frame then gives 67.5 / 640 ≈ 0.105.
                    var part = ((scfMpc.FiberInfo.CladdingDiameter * 0.5) + scfMpc.MinCentrationUM.Value) / (2.0 * scfMpc.Calibration.MicronsPerPixel);
                    radius = part / scfMpc.LiveFrameSize.Width;
                }
            }

            CentrationLimitRadius = radius;
        }

        private double? CentrationLimitRadius
        {
            set
            {
                // Only a changed value rebuilds the overlay, so repeated notifications with the
                // same radius do nothing.
                if (_centLimitRadius != value)
                {
                    _centLimitRadius = value;

                    if (_centLimitRadius.HasValue)
                    {
                        var overlay = new GraphicOverlay();
                        // Centered at 0.5, 0.5 in the same relative units as the radius, which is
                        // a fraction of frame width.
                        var co = new CircleOverlay(0.5, 0.5, _centLimitRadius.Value, 1.0, Color.Red);
                        overlay.Circles.Add(co);
                        // The overlay view is created once and reused; only its overlay is
                        // replaced.
                        if (_centrationOverlayView == null)
                            _centrationOverlayView = new OverlayView();
                        _centrationOverlayView.CurrentOverlay = overlay;
                        LiveView.AuxiliaryChild = _centrationOverlayView;
                    }
                    else
                    {
                        // Clears the auxiliary slot only if it still holds this overlay view, so
                        // any other child placed there is left alone.
                        if (_centrationOverlayView != null && LiveView.AuxiliaryChild == _centrationOverlayView)
                            LiveView.AuxiliaryChild = null;
                    }
                }
            }
        }
    }
}
