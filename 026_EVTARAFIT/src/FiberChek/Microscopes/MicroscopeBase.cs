/*
 * Provides the shared base for microscope devices: concrete subclasses feed frames in, and this
 * class handles fiber tracking, focus scoring, fiber-insertion detection, calibration storage and
 * property-change notification. Each frame goes through RaiseNewVideoFrameEvent, which stamps
 * focus metadata on it and hands it to subscribers under a reference count. A background thread
 * locates the fiber in the last live frame when requestWaiting is signalled, and measures how long
 * that takes. A one-second watchdog timer watches a frame counter while video is on. Property
 * setters follow one pattern: store the value, call an abstract or virtual On...Changed hook, then
 * raise PropertyChanged. Calibrations are read from and written to FCProCore.DB.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Timers;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Calibrations;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SmartClassFiber.Firmware;
using log4net;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Subclasses provide the device-specific parts through abstract hooks: the video start, stop
    /// and standby steps, capture, focus settings, magnification setup and the reactions to
    /// property changes.
    /// </summary>
    public abstract class MicroscopeBase : INotifyPropertyChanged, IEquatable<MicroscopeBase>, IDiscoverable, ICalibrationStore, IDisposable
    {
        /// <summary>
        /// What the microscope's button does: return to live video or freeze the image.
        /// </summary>
        public enum ButtonBehavior
        {
            /// <summary>
            /// Returns the microscope to live video when the button is pressed.
            /// </summary>
            LiveVideo,
            /// <summary>
            /// Freezes the current image when the button is pressed.
            /// </summary>
            Freeze
        }

        #region Private Fields
        /// <summary>
        /// Obtained from ThreadMarshallerService in the constructor. The tracking thread uses it to
        /// re-raise its exceptions on the dispatcher.
        /// </summary>
        protected IThreadMarshaller _threadMarshaller;
        /// <summary>
        /// RaiseNewVideoFrameEvent increments this counter for each frame it raises, wrapping
        /// modulo 256. The watchdog only checks whether the value changed between ticks.
        /// </summary>
        private int _curVidFrameCount = 0;
        /// <summary>
        /// Fires every 1000 ms while video is on and the watchdog is enabled. It logs a warning
        /// when no frame arrived since the previous tick.
        /// </summary>
        protected System.Timers.Timer _liveVidWatchdogTimer;
        /// <summary>
        /// Holds the frame count seen at the last watchdog tick. It starts at -1, so the first tick
        /// never matches a counter that is always in 0..255.
        /// </summary>
        private int _lastTickVidFrameCount = -1;
        private bool _enableWatchdogTimer = true;
        /// <summary>
        /// Neither this field nor _msPerCenterTrack is set by this class beyond what TrackFiber
        /// stores; subclasses may use these fields to pace center tracking against the frame rate.
        /// </summary>
        protected int _numFramesSinceLastCenterTrack = 0;
        protected int _msPerCenterTrack = 0;
        /// <summary>
        /// Reset to 0 on video start, magnification change and calibration change. While it is 0,
        /// _UpdateCenterTrackingRate falls back to its slowest rate of 4.
        /// </summary>
        protected double _framesPerSecond = 0;
        protected int _framesPerSecondCounter = 0;
        protected int _framesPerSecondAccumulatorMS = 0;
        protected string m_displayName;

        /// <summary>
        /// Bucket from 0 to 4 chosen by _UpdateCenterTrackingRate from the last measured tracking
        /// time. Higher values mean slower tracking.
        /// </summary>
        protected int _centerTrackingRate { get; private set; }
        /// <summary>
        /// Set by the Magnification setter. IsImageHighMag uses it to allow 500 ms of settling
        /// after a switch.
        /// </summary>
        protected DateTime _lastMagnificationChange = DateTime.Now;

        protected DateTime _lastLiveFrameTime = DateTime.MinValue;
        protected double _panXnormalized;
        protected double _panYnormalized;
        /// <summary>
        /// Starts as a default profile, so Profile is non-null before any caller assigns one.
        /// </summary>
        protected InspectionProfile _profile = InspectionProfile.NewDefaultProfile();
        /// <summary>
        /// Hole finder that locates the fiber in a frame. This class never creates it, so a
        /// subclass must assign it before OnCalibrationChanged, SetHistogram, GetFiberLocation or
        /// TrackFiber run.
        /// </summary>
        protected FiberCenter _fiberCenter;
        protected MagnificationType magnification;
        /// <summary>
        /// Assumed live frame size in pixels. OnCalibrationChanged multiplies it by microns per
        /// pixel to give the hole finder the field of view in microns.
        /// </summary>
        protected double liveFrameWidth = 640;
        protected double liveFrameHeight = 480;
        protected bool isLiveVideo;
        protected bool isConnected = true;
        protected VideoState videoState;
        /// <summary>
        /// Nullable so that the first assignment of either true or false counts as a change: null
        /// differs from both, so the change hook and PropertyChanged always fire once.
        /// </summary>
        protected bool? isAutoCenterOn = null;
        protected bool? isAutoCenterActive = null;
        protected Calibration calibration;
        private bool isInCalibrationMode;
        private bool isAutoLightingCalRunning;
        protected MicroscopeFrameData lastCapturedImage = null;
        protected CalibrationMode calibrationMode = CalibrationMode.None;
        protected bool isCheckFiberInsertionEnabled;
        /// <summary>
        /// Bright-pixel sum from the previous frame, used for rising-edge detection of an
        /// insertion. It starts at MaxValue so the very first frame cannot fire an insertion.
        /// </summary>
        private double m_PrevHistogramBrightCount = double.MaxValue;
        /// <summary>
        /// Last fiber circle seen in calibration mode for ribbon fibers. SetHistogram uses it to
        /// raise "FiberCircle" only when the center actually moves.
        /// </summary>
        private FiberCircle _lastCenter = null;
        /// <summary>
        /// Number of consecutive dark frames, capped at 100. An insertion event needs more than 5
        /// dark frames before the bright frame.
        /// </summary>
        private int m_DarkFrameCount = 0;
        protected FiberInfo m_fiberInfo = FiberInfo.Simplex;
        protected bool m_isFiberTrackingEnabled = false;
        /// <summary>
        /// Backing delegate for the explicitly implemented ICalibrationStore.ChangesCommitted
        /// event.
        /// </summary>
        protected EventHandler _changesCommittedEvent;
        /// <summary>
        /// The frame the tracking thread works on. Reads and the reference copy are guarded by
        /// lastLiveFrameLock.
        /// </summary>
        protected MicroscopeFrameData _lastLiveFrame = null;
        protected Thread fiberTrackingThread;
        /// <summary>
        /// Index 2 in the tracking thread's wait array. Setting it, as Dispose does, ends the
        /// thread's loop.
        /// </summary>
        protected AutoResetEvent terminateTrackingThread = new AutoResetEvent(false);
        /// <summary>
        /// Index 0 in the wait array. Setting it asks the tracking thread to locate the fiber in
        /// _lastLiveFrame.
        /// </summary>
        protected AutoResetEvent requestWaiting = new AutoResetEvent(false);
        /// <summary>
        /// Guards LastLiveFrame and _lastLiveFrame whenever one is read to derive view centers or
        /// fiber locations.
        /// </summary>
        protected object lastLiveFrameLock = new System.Object();
        /// <summary>
        /// Index 1 in the wait array. The Calibration setter signals it; the thread only wakes on
        /// it and does no work for this case here.
        /// </summary>
        protected AutoResetEvent reloadHoleFinders = new AutoResetEvent(false);
        protected System.Timers.Timer m_autoCenterTimer = new System.Timers.Timer(1000);
        protected double m_PrevAutoCenterBrightCount = double.MaxValue;
        internal static ILog Logger = LogManager.GetLogger("MicroscopeBase");
        #endregion Private Fields

        #region Constructor

        /// <summary>
        /// When deviceAutoCenter is true the device centers the fiber itself, so no tracking thread
        /// or auto-center timer is created. Otherwise the thread starts immediately and blocks
        /// until one of its events is signalled.
        /// </summary>
        public MicroscopeBase(bool deviceAutoCenter)
            : base()
        {
            this.DeviceAutoCenter = deviceAutoCenter;
            if (!this.DeviceAutoCenter)
            {
                // With no frame rate measured yet, this sets the tracking rate to the slowest
                // bucket, 4.
                this._UpdateCenterTrackingRate();
                fiberTrackingThread = new Thread(this.TrackFiberThread);
                // A background thread does not keep the process alive if Dispose is never called.
                fiberTrackingThread.IsBackground = true;
                if ((fiberTrackingThread.ThreadState & System.Threading.ThreadState.Unstarted) == System.Threading.ThreadState.Unstarted)
                {
                    fiberTrackingThread.Start();
                }
                // The timer is created disabled. autoCenterTimer_Tick is empty here, and
                // subclasses override it and enable the timer.
                m_autoCenterTimer = new System.Timers.Timer(1000);
                m_autoCenterTimer.Enabled = false;
                m_autoCenterTimer.Elapsed += this.autoCenterTimer_Tick;
            }
            this.magnification = MagnificationType.Low;

            // Stops the host from sleeping while a microscope object exists.
            Win32Invoke.PreventSleep();
            Win32Invoke.KeepSystemAwake();

            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

            calibration = new Calibration();

            // The watchdog is created but not started. OnStartVideo starts it, and leaving
            // VideoState.On stops it.
            _liveVidWatchdogTimer = new System.Timers.Timer(1000);
            _liveVidWatchdogTimer.Elapsed += liveVidWatchdogTimer_Elapsed;
        }

        public MicroscopeBase() : this(false)
        {
        }

        /// <summary>
        /// The handler runs on a timer thread and reads _curVidFrameCount without a lock. It only
        /// compares the counter with the value stored at the previous tick.
        /// </summary>
        void liveVidWatchdogTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_curVidFrameCount == _lastTickVidFrameCount)
            {
                // An equal count means no frame was raised since the previous tick, roughly one
                // second.
                Logger.WarnFormat("Live video is on but no frames received in the last {0:f0} ms", _liveVidWatchdogTimer.Interval);
            }
            else
            {
                _lastTickVidFrameCount = _curVidFrameCount;
            }
        }

        /// <summary>
        /// Turning the watchdog on only starts the timer when video is already on. Otherwise
        /// OnStartVideo starts it later. Turning it off stops the timer at once.
        /// </summary>
        protected bool EnableLiveVideoWatchdogTimer
        {
            get { return _enableWatchdogTimer; }
            set
            {
                if (_enableWatchdogTimer != value)
                {
                    _enableWatchdogTimer = value;
                    if (_enableWatchdogTimer)
                    {
                        if (VideoState == VideoState.On)
                        {
                            _liveVidWatchdogTimer.Start();
                        }
                    }
                    else
                    {
                        _liveVidWatchdogTimer.Stop();
                    }
                }
            }
        }
        #endregion Constructor

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The event is read directly from the field, so handlers run on the calling thread, which
        /// may be the tracking thread or a timer thread.
        /// </summary>
        protected virtual void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event Action<MicroscopeFrameData> NewVideoFrame;
        /// <summary>
        /// Copies the focus score, high-water mark and region into the frame metadata before
        /// subscribers see the frame. Subscribers that keep the frame must raise ReferenceCount
        /// themselves so the byte buffer is not returned to the pool.
        /// </summary>
        protected virtual void RaiseNewVideoFrameEvent(MicroscopeFrameData videoFrame, FocusValue focus)
        {
            videoFrame.Metadata.FocusQuality = focus.Focus;
            videoFrame.Metadata.FocusHighWaterMark = focus.FocusHW;
            videoFrame.Metadata.FocusRegion = focus.Region;
            _curVidFrameCount++;
            _curVidFrameCount %= 256;

            if (NewVideoFrame != null)
            {
                // The count is held above zero while handlers run. If it drops back to 0
                // afterwards, no handler kept the frame, and its buffer goes back to
                // ByteArrayPool.
                videoFrame.ReferenceCount++;
                NewVideoFrame(videoFrame);
                videoFrame.ReferenceCount--;
                if (videoFrame.ReferenceCount == 0)
                {
                    ByteArrayPool.Release(videoFrame.ImageBytes);
                }
            }
        }

        /// <summary>
        /// Decides whether a frame's microns per pixel matches high magnification within 0.025.
        /// Example with the base GetMicronsPerPixel and a calibration of 0.3: high is 0.3 and low
        /// is 0.6, so a frame at 0.31 is high mag. In live video it is also checked against low
        /// mag, and if it is close to both, the current Magnification setting decides.
        /// </summary>
        protected bool IsImageHighMag(MicroscopeFrameData image, bool isLiveVideo = false)
        {
            double actualMicPerPx = image.Metadata.MicronsPerPixel;
            double highMagRefMicPerPx = GetMicronsPerPixel(MagnificationType.High, isLiveVideo);
            bool result = false;

            // This Math Abs is necessary to capture Microsphere tests with
            // rounding error between 0.588118452045529 & 0.58833508214763
            if (Math.Abs(actualMicPerPx - highMagRefMicPerPx) <= 0.025)
            {
                if (isLiveVideo)
                {
                    double lowMagRefMicPerPx = GetMicronsPerPixel(MagnificationType.Low, true);

                    // Final Check is required because high & low mag are very close with binning
                    if (Math.Abs(actualMicPerPx - lowMagRefMicPerPx) <= 0.025)
                    {
                        result = Magnification == MagnificationType.High;
                    }
                    else
                    {
                        // This was true during live video, result is the same for non-live mag checks
                        result = true;
                    }
                }
                else
                {
                    // Assume valid for non-video between low & high in terms of mag
                    result = true;
                }
            }
            // When the microscope is set to High but the frame did not match, the frame still
            // counts as high mag once 500 ms have passed since the last magnification change.
            // Before that, it is treated as a frame from the transition.
            if (Magnification == MagnificationType.High && !result)
            {
                // Microscopes may have settling time, allow a little delay grace period
                if ((DateTime.Now - _lastMagnificationChange).TotalMilliseconds > 500)
                {
                    // Transition state has settled beyond grace period 
                    result = true;
                }
            }
            return result;
        }

        public event EventHandler<ButtonEventArgs> ButtonPressed;
        protected virtual void RaiseButtonPressedEvent(Object sender, ButtonEventArgs e)
        {
            if (ButtonPressed != null)
            {
                ButtonPressed(sender, e);
            }
        }

        public event EventHandler FiberInserted;
        protected virtual void RaiseFiberInsertedEvent(Object sender, EventArgs e)
        {
            if (FiberInserted != null)
            {
                FiberInserted(sender, e);
            }
        }

        public event EventHandler<AutoFocusEventArgs> AutoFocusEvent;
        protected virtual void RaiseAutoFocusEvent(AutoFocusEventType eventType, ErrorCode errorCode)
        {
            if (AutoFocusEvent != null)
            {
                AutoFocusEvent(this, new AutoFocusEventArgs(eventType, errorCode));
            }
        }

        /// <summary>
        /// Runs nothing when video is already on. Focus quality and its maximum are cleared before
        /// the subclass starts video, so no stale score is shown.
        /// </summary>
        public void StartVideo()
        {
            if (videoState != VideoState.On)
            {
                VideoState = VideoState.On;
                FocusQuality = FocusQualityMax = 0;
                OnStartVideo();
            }
        }

        protected virtual void autoCenterTimer_Tick(Object sender, ElapsedEventArgs e)
        {

        }

        /// <summary>
        /// Order: the frame rate is reset, the device starts, and the focus bar is reset and
        /// reconfigured for the current mode. _focusBar is used without a null check, so InitFocus
        /// must already have run.
        /// </summary>
        protected void OnStartVideo()
        {
            _framesPerSecond = 0;
            OnStartVideoImpl();
            _focusBar.Reset();
            UpdateFocusSettings();
            if (EnableLiveVideoWatchdogTimer)
            {
                _liveVidWatchdogTimer.Start();
            }
        }

        protected abstract void OnStartVideoImpl();

        /// <summary>
        /// The VideoState setter stops the watchdog before the subclass stops the device.
        /// </summary>
        public void StopVideo()
        {
            if (videoState != VideoState.Off)
            {
                VideoState = VideoState.Off;
                OnStopVideo();
            }
        }

        protected abstract void OnStopVideo();

        /// <summary>
        /// Standby counts as not On, so setting it also stops the watchdog.
        /// </summary>
        public void Standby()
        {
            if (videoState != VideoState.Standby)
            {
                VideoState = VideoState.Standby;
                OnStandby();
            }
        }

        protected abstract void OnStandby();

        /// <summary>
        /// The parameterless overload always asks the subclass to find the hole, meaning the fiber
        /// location, in the capture.
        /// </summary>
        public virtual MicroscopeFrameData Capture()
        {
            return Capture(true);
        }

        public abstract MicroscopeFrameData Capture(bool findHole);

        public virtual MicroscopeFrameData ApplyImageEnhancement(MicroscopeFrameData image)
        {
            return image;
        }

        /// <summary>
        /// delX and delY are fractions of the frame, applied in the opposite direction around the
        /// frame center. Example: width 640 and delX 0.1 give relX = 320 - 64 = 256. Nothing
        /// happens while there is no live frame.
        /// </summary>
        public void PanViewCenter(double delX, double delY)
        {
            lock (lastLiveFrameLock)
            {
                if (LastLiveFrame != null)
                {
                    //Pan view center is by an inverted directions
                    //increase in centerX means center is moved to left
                    //decrease in centerY means center if moved to bottom
                    //hence, we invert the directions
                    double relX = LastLiveFrame.Width / 2.0 - delX * LastLiveFrame.Width;
                    double relY = LastLiveFrame.Height / 2.0 - delY * LastLiveFrame.Height;
                    FiberCircle newView = new RelativeFiberLocation(LastLiveFrame, relX, relY, 0);
                    SetViewCenter(newView);
                }
            }
        }

        /// <summary>
        /// relX and relY are fractions of the last live frame size. Example: 0.5 × 640 = 320 px.
        /// Nothing happens until a live frame exists.
        /// </summary>
        public void SetViewCenter(double relX, double relY)
        {
            lock (lastLiveFrameLock)
            {
                if (LastLiveFrame != null)
                {
                    double px = relX * LastLiveFrame.Width;
                    double py = relY * LastLiveFrame.Height;
                    FiberCircle newView = new RelativeFiberLocation(LastLiveFrame, px, py, 0);
                    SetViewCenter(newView);
                }
            }
        }
        public abstract void SetViewCenter(FiberCircle center);

        public abstract void MoveFocusMotor(int steps);

        public virtual void CalibrateFocusMotor()
        {
        }

        public abstract void ShowAdvancedDialog();

        protected abstract void SetupHighMagInspection();

        protected abstract void SetupLowMagInspection();

        public abstract bool RunAutoFocus();

        public abstract double Exposure { get; set; }

        public abstract double ExposureStep { get; }

        /// <summary>
        /// In the base version low magnification is twice the calibrated microns per pixel, and the
        /// live-video flag is ignored. Example: calibration 0.4 gives high 0.4 and low 0.8. With no
        /// calibration, a fixed 0.5 is returned.
        /// </summary>
        public virtual double GetMicronsPerPixel(MagnificationType mag, bool isLiveVideo)
        {
            if (Calibration != null)
            {
                return mag == MagnificationType.Low ? Calibration.MicronsPerPixel * 2 : Calibration.MicronsPerPixel;
            }
            else
            {
                return .5; // guess
            }
        }

        #endregion Public Methods

        #region Private Methods
        protected abstract void OnMagnificationChangedImpl();
        /// <summary>
        /// The frame rate is reset because a mag switch changes the frame stream. The subclass then
        /// switches optics, and the focus settings are re-derived for the new magnification.
        /// </summary>
        protected void OnMagnificationChanged()
        {
            _framesPerSecond = 0;
            OnMagnificationChangedImpl();
            UpdateFocusSettings();
        }
        protected abstract void OnIsLiveVideoChanged();
        protected abstract void OnIsAutoCenterOnChanged();

        protected abstract void OnCalibrationChangedImpl();
        protected abstract void OnProfileChangedImpl();

        protected abstract void OnLastCapturedImageChanged();
        protected abstract void OnCalibrationModeChanged();
        protected abstract void OnIsCheckFiberInsertiontEnabledChanged();
        protected abstract void OnIsConnectedChanged();
        #endregion

        #region Virtual Methods
        protected virtual void OnIsAutoCenterActiveChanged()
        {
        }

        public override string ToString()
        {
            return FullName;
        }

        /// <summary>
        /// Two nulls are equal, one null is a difference, and two non-null microscopes differ when
        /// Equals, which compares FullName and DisplayName, fails.
        /// </summary>
        public static bool AreDifferent(MicroscopeBase oldVal, MicroscopeBase newVal)
        {
            if ((oldVal == null) != (newVal == null))
            {
                return true;
            }
            if (oldVal != null && newVal != null)
            {
                if (!oldVal.Equals(newVal))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void EnterCalibrationMode()
        {
            CurrentCalibrationMode = CalibrationMode.Calibration;
        }

        public virtual void ExitCalibrationMode()
        {
            CurrentCalibrationMode = CalibrationMode.None;
        }

        public virtual void EnterLightingCalMode()
        {
            CurrentCalibrationMode = CalibrationMode.Lighting;
        }

        /// <summary>
        /// Leaving lighting calibration returns to ordinary calibration mode, not to None. The
        /// lighting mode is nested inside calibration.
        /// </summary>
        public virtual void ExitLightingCalMode()
        {
            CurrentCalibrationMode = CalibrationMode.Calibration;
        }
        #endregion Virtual Methods

        #region Public Properties

        //		Identity //
        #region Microscope
        public virtual MicroscopeType MicroscopeType { get; protected set; }

        public virtual String FullName { get; protected set; }
        //shortName is used by the db field so we need it to be the same
        public virtual String ShortName { get; protected set; }
        /// <summary>
        /// Only a changed value raises PropertyChanged, so assigning the same name again does
        /// nothing.
        /// </summary>
        public String DisplayName
        {
            get { return m_displayName; }
            set
            {
                if (m_displayName != value)
                {
                    m_displayName = value;
                    NotifyPropertyChanged("DisplayName");
                }
            }
        }

        /// <summary>
        /// Serial Number of our Microscope
        /// </summary>        
        public virtual String SerialNumber { get; protected set; }

        public virtual Size LiveFrameSize { get; protected set; }

        protected bool DeviceAutoCenter { get; set; }

        /// <summary>
        /// Which Camera we are using
        /// Video, Still, or none
        /// </summary>
        public virtual String Sensor { get; protected set; }

        public virtual double FocusQuality { get; protected set; }

        public virtual double FocusQualityMax { get; protected set; }

        public virtual FocusRegion FocusQualityRegion { get; protected set; }

        public virtual bool SupportsAutoFocus { get; internal set; }

        public virtual bool SupportsCaptureMode { get; internal set; }

        public virtual bool SupportsInspection { get; internal set; }

        public virtual bool SupportsLightingCalibration { get; internal set; }

        public virtual bool SupportsSpatialCalibration { get; set; }

        public virtual bool SupportsAutoCenter { get; internal set; }

        public virtual bool SupportsMagnificationChange { get; internal set; }

        public virtual LightingCalSupport LightingCalSupport { get; internal set; }

        protected virtual int IgnoreFrames { get; set; }

        public virtual LightingCalMode LightingCalMode { get; set; }

        public virtual object ConnectionPathID { get; protected set; }

        public virtual ConnectionType ConnectionType { get; protected set; }

        /// <summary>
        /// This can block, it attempts to get the current version from the microscope.
        /// </summary>
        /// <exception cref="ThreadException"></exception>
        public virtual Version CurrentFirmware
        {
            get { return new Version(0, 0, 0, 0); }
        }

        /// <summary>
        /// The firmware package that UpgradeFirmware installs, handed in by the holder of the firmware
        /// catalog; null when none is known. The update disposes it.
        /// </summary>
        public IP5000iFirmwarePackage FirmwarePackage { get; set; }

        /// <summary>
        /// The version FirmwarePackage installs on this microscope; null when there is none to install.
        /// </summary>
        public virtual Version NewFirmware
        {
            get { return null; }
        }

        /// <summary>
        /// Installs FirmwarePackage; false when there is none or the microscope takes no firmware.
        /// </summary>
        public virtual bool UpgradeFirmware()
        {
            return false;
        }

        /// <summary>
        /// Is the microscope not responding to a command.  this may mean that the microscope is resetting.
        /// </summary>
        public virtual bool IsNotResponding { get { return false; } }

        /// <summary>
        /// Is the microscope going through a reset process.
        /// </summary>
        public bool IsResetting { get; set; }

        /// <summary>
        /// Exposes the same hole finder that the tracking thread and SetHistogram use. It is null
        /// until a subclass assigns _fiberCenter.
        /// </summary>
        public IHoleFinder HoleFinder
        {
            get { return _fiberCenter; }
        }

        /// <summary>
        /// Which magnification mode are we in
        /// High or Low
        /// Both people and machines can select magnification mode,
        /// but only machines can retrieve the current mode.
        /// </summary>
        public virtual MagnificationType Magnification
        {
            // The change time is recorded after the subclass hook and the notification have run.
            // IsImageHighMag measures its 500 ms grace period from that moment.
            get { return magnification; }
            set
            {
                if (magnification != value)
                {
                    Logger.DebugFormat("Changing mag from {0} to {1}", magnification, value);
                    magnification = value;
                    OnMagnificationChanged();
                    NotifyPropertyChanged("Magnification");
                    _lastMagnificationChange = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// are we inspecting or in live video mode
        /// processing frames as they come in
        /// will always be live for microscopes w/o capture ability
        /// </summary>
        public virtual bool IsLiveVideo
        {
            get { return isLiveVideo; }
            set
            {
                if (isLiveVideo != value)
                {
                    isLiveVideo = value;
                    OnIsLiveVideoChanged();
                    NotifyPropertyChanged("IsLiveVideo");
                }
            }
        }

        /// <summary>
        /// Is the microscope feeding video
        /// Only applies to microscopes in capture mode
        /// on live video microscopes we just stop processing frames
        /// Microscopes in capture mode need to be told to start feeding video
        /// </summary>
        public virtual VideoState VideoState
        {
            // Any state other than On stops the watchdog, so it cannot warn about missing frames
            // while video is intentionally stopped.
            get { return videoState; }
            protected set
            {
                if (videoState != value)
                {
                    videoState = value;
                    NotifyPropertyChanged("VideoState");
                    if (videoState != VideoState.On)
                    {
                        _liveVidWatchdogTimer.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// is auto center on
        /// micrsoocope can be in autocenter mode but not auto centering because
        /// previous frame failed to find the center
        /// </summary>
        public virtual bool IsAutoCenterOn
        {
            // Reads false until the property is first assigned.
            get { return isAutoCenterOn ?? false; }
            set
            {
                if (isAutoCenterOn != value)
                {
                    isAutoCenterOn = value;
                    OnIsAutoCenterOnChanged();
                    NotifyPropertyChanged("IsAutoCenterOn");
                }
            }
        }

        /// <summary>
        /// Ribbon is the only fiber type ruled out.
        /// </summary>
        protected bool IsFiberTypeValidForAutoCenter(FiberType fiberType)
        {
            // Every fiber type except Ribbon is accepted.
            if (fiberType == FiberType.Ribbon)
                return false;
            return true;
        }

        /// <summary>
        /// is a 1 off center auto center operationg happening
        /// </summary>
        public virtual bool IsAutoCenterActive
        {
            get { return isAutoCenterActive ?? false; }
            protected set
            {
                if (isAutoCenterActive != value)
                {
                    isAutoCenterActive = value;
                    OnIsAutoCenterActiveChanged();
                    NotifyPropertyChanged("IsAutoCenterActive");
                }
            }
        }

        /// <summary>
        /// Unlike most setters here, there is no equality check, so assigning the same profile
        /// again still runs OnProfileChangedImpl and raises PropertyChanged.
        /// </summary>
        public virtual InspectionProfile Profile
        {
            get { return _profile; }
            set
            {
                _profile = value;
                OnProfileChanged();
                NotifyPropertyChanged("Profile");
            }
        }
        #endregion Microscope
        #region Calibration
        /// <summary>
        /// Compared by reference only; the object casts avoid any overloaded equality on
        /// Calibration. A new instance signals reloadHoleFinders to the tracking thread and then
        /// recalibrates the hole finder and focus settings.
        /// </summary>
        public virtual Calibration Calibration
        {
            get { return calibration; }
            set
            {
                if ((object)calibration != (object)value)
                {
                    calibration = value;
                    reloadHoleFinders.Set();
                    OnCalibrationChanged();
                    NotifyPropertyChanged("Calibration");
                }
            }
        }

        //		Calibration		//
        protected void OnProfileChanged()
        {
            OnProfileChangedImpl();
        }
        /// <summary>
        /// The hole finder is always given the low-magnification scale. Example: 640 × 480 px at
        /// 1.0 µm/px low mag gives a field of 640 × 480 µm. UpdateFocusSettings then applies the
        /// new calibration to the focus bar.
        /// </summary>
        protected void OnCalibrationChanged()
        {
            _framesPerSecond = 0;
            OnCalibrationChangedImpl();
            _focusBar.Reset();

            // update HoleFinder for Calibration change
            double micronPerPixel = GetMicronsPerPixel(MagnificationType.Low, false);
            double frameWidthInMicrons = liveFrameWidth * micronPerPixel;
            double frameHeightInMicrons = liveFrameHeight * micronPerPixel;
            _fiberCenter.Calibrate(frameWidthInMicrons, frameHeightInMicrons, micronPerPixel);
            UpdateFocusSettings();
        }

        /// <summary>
        /// are we calibrating (this must be set to true and inspecting to false to get microscope
        /// to feed high res images
        /// </summary>
        public virtual bool IsInCalibrationMode
        {
            get { return isInCalibrationMode; }
            set
            {
                if (isInCalibrationMode != value)
                {
                    isInCalibrationMode = value;
                    NotifyPropertyChanged("IsInCalibrationMode");
                }
            }
        }

        /// <summary>
        /// are we running the automated lighting calibration
        /// </summary>
        public virtual bool IsAutoLightingCalRunning
        {
            get { return isAutoLightingCalRunning; }
            set
            {
                if (isAutoLightingCalRunning != value)
                {
                    isAutoLightingCalRunning = value;
                    NotifyPropertyChanged("IsAutoLightingCalRunning");
                }
            }
        }

        /// <summary>
        /// Every assignment, even of the same frame, calls OnLastCapturedImageChanged and raises
        /// PropertyChanged.
        /// </summary>
        protected virtual MicroscopeFrameData LastCapturedImage
        {
            get { return lastCapturedImage; }
            set
            {
                lastCapturedImage = value;
                OnLastCapturedImageChanged();
                NotifyPropertyChanged("LastCapturedImage");
            }
        }

        public virtual CalibrationMode CurrentCalibrationMode
        {
            get { return calibrationMode; }
            protected set
            {
                if (calibrationMode != value)
                {
                    calibrationMode = value;
                    OnCalibrationModeChanged();
                    NotifyPropertyChanged("CurrentCalibrationMode");
                }
            }
        }
        #endregion Calibration

        #region Inspection
        public virtual bool IsCheckFiberInsertionEnabled
        {
            get { return isCheckFiberInsertionEnabled; }
            set
            {
                if (isCheckFiberInsertionEnabled != value)
                {
                    isCheckFiberInsertionEnabled = value;
                    OnIsCheckFiberInsertiontEnabledChanged();
                    NotifyPropertyChanged("IsCheckFiberInsertionEnabled");
                }
            }
        }
        public virtual bool IsConnected
        {
            get { return isConnected; }
            set
            {
                if (isConnected != value)
                {
                    isConnected = value;
                    OnIsConnectedChanged();
                    NotifyPropertyChanged("IsConnected");
                }
            }
        }

        /// <summary>
        /// Builds a histogram only in calibration mode. Devices that center themselves get their
        /// fiber tracked here, with the radius set to half the cladding in pixels. Example: a 125
        /// µm cladding at 0.5 µm/px gives a radius of 125 px.
        /// </summary>
        protected virtual void SetHistogram(MicroscopeFrameData imageData)
        {
            if (IsInCalibrationMode)
            {
                if (DeviceAutoCenter)
                {
                    _fiberCenter.Track(imageData, Profile);
                    ((Circle)imageData.Metadata.FiberCircle).Radius = 0.5 * (Profile.CladdingDiameter / GetMicronsPerPixel(Magnification, true));
                }
                // The fiber circle is null when the hole finder has not located the fiber yet. In
                // that case every later branch falls back to a whole-image histogram.
                FiberCircle fiberCircle = _fiberCenter.Known() ? _fiberCenter.Last(imageData) : null;
                // map does not give us all the information we need but this will trigger the UI to send a command to the microscope to get us the full fiber state
                if (fiberCircle != null && calibration.FiberType == FiberType.Ribbon)
                {
                    // "FiberCircle" is raised only when the ribbon center moves or on the first
                    // center found, which avoids a notification on every frame.
                    if (null == _lastCenter || ((Circle)fiberCircle).XCenter != ((Circle)_lastCenter).XCenter || ((Circle)_lastCenter).YCenter != ((Circle)fiberCircle).YCenter)
                    {
                        NotifyPropertyChanged("FiberCircle");
                    }
                    _lastCenter = fiberCircle;
                }

                // FV-series row/col aren't identified in defective range
                // need to try to recalculate (hopefully) valid range
                if (MicroscopeUtils.IsFVFamily(MicroscopeType) && fiberCircle != null
                    && Magnification == MagnificationType.High && LightingCalMode == LightingCalMode.HighStill ||
                    this is SCFMicroscope && ((SCFMicroscope)this).DeviceFamily == DeviceFamily.SmartViewPro
                    && fiberCircle != null && Magnification == MagnificationType.Low
                    && LightingCalMode == LightingCalMode.LowLive
                    && calibration.FiberType == FiberType.Ribbon)
                {
                    // Because && binds tighter than ||, this branch covers either an FV-family
                    // microscope at high mag in HighStill mode, or a SmartViewPro at low mag in
                    // LowLive mode with ribbon fiber. Both require a known fiber circle, and the
                    // bins are then taken over the circle region only.
                    imageData.RawBins = Histogram.GetBins(imageData.ImageBytes, imageData.Width, imageData.Height, fiberCircle);
                }
                else
                {
                    imageData.RawBins = Histogram.GetBins(imageData.ImageBytes);
                }
                imageData.Histogram = new Histogram(imageData.RawBins);
            }
        }

        /// <summary>
        /// Detects an insertion as a jump from a dark frame to a bright one. Example: six frames
        /// with a bright sum of 500 set the dark count to 6. A next frame at 20000 fires the event
        /// and resets the count, and a following frame at 20000 does not fire again because the
        /// previous sum is no longer below 10000.
        /// </summary>
        protected virtual void CheckForFiberInsertion(MicroscopeFrameData frameData)
        {
            uint[] bins = Histogram.GetBins(frameData.ImageBytes);
            uint sumOfBinsAboveThreshold = 0;

            // Sum the bins above the 100%'th one
            // this will indicate a fiber has been inserted into camera FOV
            for (int i = 101; i < bins.Length; i++)
            {
                sumOfBinsAboveThreshold += bins[i];
            }

            // Accumulate dark frames till fiber (lots of bright pix) are found
            if (sumOfBinsAboveThreshold < (uint)10000 && m_DarkFrameCount < 100)
            {
                m_DarkFrameCount += 1;
            }

            // for DEF-6244 make sure we don't fire the inserted event multiple
            // times for a single fiber insert.
            if (m_PrevHistogramBrightCount < 10000 && sumOfBinsAboveThreshold > (uint)10000
                && m_DarkFrameCount > 5) // only fire off rapid detected fiber events
            {
                //fire inserted event
                FCProCore.App.ThreadMarshaller.InvokeAsync(new Action(delegate
                {
                    RaiseFiberInsertedEvent(this, new EventArgs());
                }));

                m_DarkFrameCount = 0;  // Start tracking the dark frames again                
            }
            m_PrevHistogramBrightCount = sumOfBinsAboveThreshold;
        }

        public virtual FiberInfo FiberInfo
        {
            get { return m_fiberInfo; }
            set { m_fiberInfo = value; }
        }
        /// <summary>
        /// Only a changed value raises PropertyChanged. Nothing in this class reads the flag.
        /// </summary>
        public virtual bool IsFiberTrackingEnabled
        {
            get
            {
                return m_isFiberTrackingEnabled;
            }
            set
            {
                if (m_isFiberTrackingEnabled != value)
                {
                    m_isFiberTrackingEnabled = value;
                    NotifyPropertyChanged("IsFiberTrackingEnabled");
                }
            }
        }
        #endregion Inspection
        #endregion Public Properties

        #region Public Methods

        //		Identity		//
        #region Microscope

        public MicroscopeFrameData LastLiveFrame { get; set; }

        #endregion Microscope

        //		Calibration		//
        #region Calibration
        public virtual int MaxNumCalibrations { get { return Int32.MaxValue; } }
        /// <summary>
        /// Writes straight through to FCProCore.DB. The flags choose whether calibration data and
        /// metadata are included.
        /// </summary>
        internal virtual void SaveCalibration(Calibration calibration, bool includeData, bool includeMetadata)
        {
            Logger.Debug("");
            FCProCore.DB.SaveCalibration(calibration, includeData, includeMetadata);
        }
        internal virtual void SaveCalibrations(IList<Calibration> calibrations, bool includeData, bool includeMetadata)
        {
            Logger.Debug("");
            foreach (Calibration calibration in calibrations)
            {
                FCProCore.DB.SaveCalibration(calibration, includeData, includeMetadata);
            }
        }
        internal virtual void DeleteCalibration(Calibration calibration)
        {
            Logger.Debug("");
            FCProCore.DB.DeleteCalibration(calibration);
        }
        public virtual Calibration GetDefaultCalibration()
        {
            Logger.Debug("");
            return FCProCore.DB.GetDefaultCalibration((IMicroscope)this);
        }
        /// <summary>
        /// Only calibrations whose metadata names this microscope's FullName are returned. Each one
        /// is cloned and the result is materialized, so callers can edit them without touching the
        /// database's objects.
        /// </summary>
        public virtual IEnumerable<Calibration> GetCalibrations()
        {
            Logger.Debug("");
            return FCProCore.DB.Calibrations
                .Where(c => c.Metadata.MicroscopeName == FullName)
                .Select(c => c.Clone())
                .ToList();
        }

        event EventHandler ICalibrationStore.ChangesCommitted
        {
            add { _changesCommittedEvent += value; }
            remove { _changesCommittedEvent -= value; }
        }

        /// <summary>
        /// Runs the subclass commit first and raises ChangesCommitted only after it returns. If the
        /// commit throws, no event fires.
        /// </summary>
        void ICalibrationStore.CommitChanges(IEnumerable<Calibration> savedCals, IEnumerable<Calibration> deletedCals)
        {
            Logger.Debug("");
            CommitChangesImpl(savedCals, deletedCals);
            if (_changesCommittedEvent != null)
            {
                _changesCommittedEvent(this, EventArgs.Empty);
            }
        }

        void ICalibrationStore.CommitSingle(Calibration savedCal)
        {
            Logger.Debug("");
            CommitSingleImpl(savedCal);
            if (_changesCommittedEvent != null)
            {
                _changesCommittedEvent(this, EventArgs.Empty);
            }
        }

        protected virtual void CommitSingleImpl(Calibration savedCal)
        {
            FCProCore.DB.SaveCalibration(savedCal, true, true);
        }
        /// <summary>
        /// Deletions run before saves, so a calibration in both lists ends up saved.
        /// </summary>
        protected virtual void CommitChangesImpl(IEnumerable<Calibration> savedCals, IEnumerable<Calibration> deletedCals)
        {
            foreach (Calibration cal in deletedCals)
            {
                FCProCore.DB.DeleteCalibration(cal);
            }
            FCProCore.DB.SaveCalibrations(savedCals, true, true);

        }
        #endregion Calibration

        //		Inspection		//
        #region Inspection
        protected void InitFocus(OPTICAL_SYSTEM optics)
        {
            if (_focusBar == null)
            {
                _focusBar = new FocusBar(optics);
            }
        }
        protected FocusBar _focusBar { get; private set; }
        public void UpdateFocusSettings()
        {
            UpdateFocusSettings(IsLiveVideo, Magnification == MagnificationType.High);
        }
        public FocusRegion GetFocusRegion(double focusValue)
        {
            return GetFocusRegionImpl(focusValue);
        }

        protected abstract FocusRegion GetFocusRegionImpl(double focusValue);

        protected abstract void UpdateFocusSettings(bool isLiveVideo, bool isHighMag);
        /// <summary>
        /// Passes the current fiber info and calibration to the focus bar. Subclasses call this
        /// from their UpdateFocusSettings(bool, bool) override.
        /// </summary>
        protected void UpdateFocusSettings(FiberInfo fiberInfo, Calibration cal, bool imageIsHighMag, bool imageIsBinned)
        {
            _focusBar.UpdateSettings(fiberInfo, cal, imageIsHighMag, imageIsBinned);
        }

        /// <summary>
        /// Runs the focus bar's tracking on the frame and writes its score, high-water mark and
        /// region into the frame metadata as a side effect.
        /// </summary>
        protected FocusValue CalculateFocus(MicroscopeFrameData frame, Circle fiberCenter)
        {
            FocusValue focusValueObj = _focusBar.Track(frame, fiberCenter);
            frame.Metadata.FocusQuality = focusValueObj.Focus;
            frame.Metadata.FocusHighWaterMark = focusValueObj.FocusHW;
            frame.Metadata.FocusRegion = focusValueObj.Region;
            return focusValueObj;
        }
        /// <summary>
        /// Scores a still frame four times through the focus bar and keeps the highest focus and
        /// highest region number. The result carries no high-water mark.
        /// </summary>
        protected FocusValue CalculateStillFocus(MicroscopeFrameData frame, Circle fiberCenter)
        {
            FocusValue focusValue = new FocusValue();
            for (int i = 0; i < 4; ++i)
            {
                FocusValue fv = CalculateFocus(frame, fiberCenter);

                frame.Metadata.FocusQuality = Math.Max(frame.Metadata.FocusQuality, fv.Focus);
                frame.Metadata.FocusRegion = (FocusRegion)Math.Max((int)frame.Metadata.FocusRegion,
                    (int)fv.Region);
            }
            focusValue.Focus = frame.Metadata.FocusQuality;
            focusValue.Region = frame.Metadata.FocusRegion;
            return focusValue;
        }

        /// <summary>
        /// Gets the fiber location from the last live frame.
        /// </summary>
        /// <returns>null if location is not known.</returns>
        public FiberCircle GetFiberLocation()
        {
            FiberCircle result = null;
            lock (lastLiveFrameLock)
            {
                if (LastLiveFrame != null)
                {
                    return _fiberCenter.Known() ? _fiberCenter.Last(LastLiveFrame) : null;
                }
            }
            return result;
        }

        /// <summary>
        /// Updates the last live frame fiber location information.
        /// </summary>
        /// <param name="timer">The timer to use to measure how long it takes to compute.</param>
        protected void TrackFiber(Stopwatch timer)
        {
            if (_lastLiveFrame != null)
            {
                MicroscopeFrameData lastFrame = null;
                lock (lastLiveFrameLock)
                {
                    lastFrame = _lastLiveFrame;
                }
                if (lastFrame != null)
                {
                    timer.Restart();
                    _fiberCenter.Track(lastFrame, Profile);
                    timer.Stop();
                    _msPerCenterTrack = (int)timer.ElapsedMilliseconds;
                    _UpdateCenterTrackingRate();
                    // Raised on the tracking thread. Listeners must marshal the notification to
                    // the UI thread themselves.
                    NotifyPropertyChanged("FiberCircle");
                }
            }
        }

        /// <summary>
        /// Background thread used to compute fiber location.
        /// </summary>
        protected void TrackFiberThread(object state)
        {
            try
            {
                WaitHandle[] waithandles = new WaitHandle[] { requestWaiting, reloadHoleFinders, terminateTrackingThread };
                bool runningTracking = true;
                int handlePriority = 0;
                Stopwatch timer = new Stopwatch();
                while (runningTracking)
                {
                    handlePriority = WaitHandle.WaitAny(waithandles);
                    if (_lastLiveFrame == null && handlePriority == WaitHandle.WaitTimeout)
                    {
                        continue;
                    }
                    
                    switch (handlePriority)
                    {
                        case 0:
                            TrackFiber(timer);
                            break;
                        case 1:
                            break;
                        case 2:
                            runningTracking = false;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the thread. It is wrapped in a ThreadException and rethrown on
                // the dispatcher, so it surfaces on the UI thread instead of being lost.
                if (_threadMarshaller != null)
                {
                    _threadMarshaller.DispatcherBeginInvoke(new Action(delegate
                                        { throw new ThreadException(ex); }));
                }
            }
        }

        /// <summary>
        /// Maps the last tracking time to a bucket: under 20 ms gives 0, under 40 gives 1, under 60
        /// gives 2, under 80 gives 3, and anything else gives 4. Example: 45 ms gives 2. Until both
        /// the frame rate and a tracking time are known, the rate stays 4.
        /// </summary>
        private void _UpdateCenterTrackingRate()
        {
            int centerTrackingRate = 4;
            if (_framesPerSecond > 0 && _msPerCenterTrack > 0)
            {
                if (_msPerCenterTrack < 20)
                {
                    centerTrackingRate = 0;
                }
                else if (_msPerCenterTrack < 40)
                {
                    centerTrackingRate = 1;
                }
                else if (_msPerCenterTrack < 60)
                {
                    centerTrackingRate = 2;
                }
                else if (_msPerCenterTrack < 80)
                {
                    centerTrackingRate = 3;
                }
            }
            _centerTrackingRate = centerTrackingRate;
        }
        #endregion Inspection

        //		Object		//
        #region Object
        public bool Equals(MicroscopeBase other)
        {
            // Two microscopes count as equal when both FullName and DisplayName match.
            return (other != null && FullName == other.FullName && DisplayName == other.DisplayName);
        }
        ~MicroscopeBase()
        {
            Dispose(true);
        }
        /// <summary>
        /// Releasing the hole finder and focus bar and signalling terminateTrackingThread lets the
        /// tracking thread leave its loop. SuppressFinalize stops the finalizer from running
        /// Dispose a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Subclasses that override this should call the base version so the hole finder and focus
        /// bar are released and the tracking thread is stopped.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_fiberCenter != null)
                    _fiberCenter.Dispose();
                if (_focusBar != null)
                    _focusBar.Dispose();
                if (terminateTrackingThread != null)
                    terminateTrackingThread.Set();
            }
        }

        #endregion Object

        #endregion Public Methods
    }

}
