/*
 * Wraps an IOV9120Camera COM object as a MicroscopeBase. It claims the camera by giving it the
 * handle of a hidden native window, then picks focus optics, the tracker size and the starting pan
 * from the sensor string and microscope type. It reapplies resolution, sensitivity and lighting
 * whenever magnification, calibration or live/still mode changes. Live pictures arrive in
 * OnReceiveImage, are copied into managed buffers by GetImageData, and go to a thread-pool worker
 * for insertion checks, center tracking, focus scoring and the new-frame event. Capture,
 * CheckLiveAutoCenter and SetViewCenter all run under the static _lockCenterCapture. Autofocus,
 * magnification changes and focus calibration turn camera messages and buttons off and on again
 * around their work.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using FiberLib;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Native;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek;
using EVTARA.FIT.FiberChek.FCProCore.App;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using log4net;
using UCam2Lib;
using WSIFiber2Lib;
using Message = System.Windows.Forms.Message;
using Application = System.Windows.Forms.Application;
using Size = System.Drawing.Size;
using DirectFiber2Lib;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// The instance passes itself to AdviseCameraEvents as its own event sink, and the returned
    /// cookie is kept in m_CameraEventCookie until SuspendCameraMessages(true) or Dispose unadvises
    /// it.
    /// </summary>
    internal class ComMicroscope : MicroscopeBase, DirectFiber2Lib.ICameraEvents
    {
        /// <summary>
        /// Frame size and zoom that UpdateResolution sends through highResCamera for the
        /// five-megapixel sensor when the high-magnification resolution Res1280x960 is requested.
        /// </summary>
        private const FrameSizeType FIVEMP_HIGHMAG_FRAMESIZE = FrameSizeType.Frame1228x960;
        private const ZoomType FIVEMP_HIGHMAG_ZOOM = ZoomType.x2;

        /// <summary>
        /// The low-magnification pair. Capture and OnReceiveImage later halve these frames by 2x2
        /// averaging in ReduceImageData.
        /// </summary>
        private const FrameSizeType FIVEMP_LOWMAG_FRAMESIZE = FrameSizeType.Frame1024x768;
        private const ZoomType FIVEMP_LOWMAG_ZOOM = ZoomType.x2;
        /// <summary>
        /// Sensor string compared with Sensor to choose the five-megapixel paths: the 1280x960
        /// tracker, 3/16 pan, frame-size/zoom resolution, 2x2 downsampling at low magnification,
        /// doubled still microns-per-pixel, and the 5/16..11/16 centering clamp.
        /// </summary>
        internal const string FIVE_MEGAPIXEL_SENSOR = "UI148x-M";

        /// <summary>
        /// Window message identifiers matched in WndProc. The capture message carries button bits
        /// in WParam and the focus message carries none.
        /// </summary>
        private const int FCP_CAMERA_ADV_CAPTURE = 34758;
        private const int FCP_CAMERA_ADV_FOCUS = 34728;
        /// <summary>
        /// Masks tested against WParam of the capture message. For example, WParam 17 gives 17
        /// &amp; 1 = 1, so capture is pressed, and 17 &amp; 16 = 16, so focus is pressed.
        /// </summary>
        private const int BIT_MASK_BTN_CAPTURE = 1;
        private const int BIT_MASK_BTN_FOCUS = 16;

        /// <summary>
        /// Camera COM object owned by this instance through its Owner property. Dispose sets Owner
        /// back to 0 and nulls the field.
        /// </summary>
        private IOV9120Camera DF2LibCamera;
        /// <summary>
        /// Rewritten by GetImageData from every decoded picture, including stills.
        /// CheckLiveAutoCenter uses it for the frame midpoint and the 5% tolerance.
        /// </summary>
        private Size m_liveFrameSize = new Size(0, 0);
        /// <summary>
        /// Hidden window whose handle becomes the camera Owner and the button and message drains,
        /// so camera notifications reach WndProc.
        /// </summary>
        NativeWindowImpl nativeWindow;
        /// <summary>
        /// Filled by UpdateSensitivity and read by UpdateLighting. While it is null, UpdateLighting
        /// changes nothing on the camera.
        /// </summary>
        private SensitivityInfo m_sensitivity;
        /// <summary>
        /// Checked first by autoCenterTimer_Tick. Only SuspendAutoCenter writes it.
        /// </summary>
        bool m_isAutoCenterSuspended;
        /// <summary>
        /// Null when the camera lacks DirectFiber2Lib.IHighResolutionCamera. The five-megapixel
        /// resolution, centering and low-magnification reduction paths then fall back to the plain
        /// Resolution property and ZoomIn, or are skipped.
        /// </summary>
        DirectFiber2Lib.IHighResolutionCamera highResCamera;
        /// <summary>
        /// True while the drains are detached and events unadvised. It starts false, which is why
        /// the constructor toggles it once.
        /// </summary>
        bool m_suspendCamMsgs;
        /// <summary>
        /// Tracks only the button drain. The message drain and event advice are governed by
        /// m_suspendCamMsgs.
        /// </summary>
        bool m_suspendCamButtons;
        /// <summary>
        /// Zero means no event connection is advised. It is compared with 0 before every unadvise.
        /// </summary>
        int m_CameraEventCookie;
        /// <summary>
        /// While true, magnification and live/still changes leave sensitivity and lighting
        /// untouched, so values set during lighting calibration are not overwritten.
        /// ExitLightingCalMode reapplies them.
        /// </summary>
        private bool inLightingCalMode;
        /// <summary>
        /// One-shot two-second timer whose Elapsed handler queues a still Capture onto the
        /// dispatcher and stores it in LastCapturedImage.
        /// </summary>
        System.Timers.Timer grabStillFrameTimer;
        /// <summary>
        /// One-shot 500 ms timer restarted by every MoveFocusMotor. The buttons therefore stay
        /// detached until 500 ms after the last manual step.
        /// </summary>
        System.Timers.Timer endManualFocusTimer;
        /// <summary>
        /// Stamped by MoveFocusMotor. OnReceiveImage skips fiber-insertion checks for 500 ms after
        /// it.
        /// </summary>
        DateTime m_lastManualFocusTime;
        /// <summary>
        /// Latest focus score written on the thread-pool worker in OnReceiveImage.
        /// CalibrateFocusMotor polls it after WaitForFrame.
        /// </summary>
        private double m_CurrentCOMFocusValue;
        /// <summary>
        /// Milliseconds Capture sleeps before each grab attempt while _DelayBeforeCapture is set.
        /// </summary>
        int COM_SLEEP_DELAY = 300;
        public override Size LiveFrameSize
        {
            get { return m_liveFrameSize; }
            protected set { m_liveFrameSize = value; }
        }
        /// <summary>
        /// Chains to the camera constructor, so all its checks and setup run first, then records
        /// which connection path the device came from.
        /// </summary>
        public ComMicroscope(ComMicroscopeDevInterface devInterface)
            : this(devInterface.DF2LibCamera)
        {
            ConnectionPathID = devInterface.ConnectionPathID;
        }

        /// <summary>
        /// Rejects a null camera and one whose Owner is non-zero; a non-zero Owner is taken to mean
        /// another window handle holds it. Name, serial number, sensor and capabilities are derived
        /// before any camera state is changed.
        /// </summary>
        public ComMicroscope(IOV9120Camera DF2LibCamera)
        {
            if (DF2LibCamera == null)
            {
                throw new ArgumentNullException("DF2LibCamera");
            }
            if (DF2LibCamera.Owner != 0)
            {
                throw new ArgumentException("The IOV9120Camera is already in use and owned by another window handle.");
            }

            this.DF2LibCamera = DF2LibCamera;

            MicroscopeName microscopeName;
            // The full camera name is mapped to display names and an FC2 short name, and that
            // short name also determines MicroscopeType.
            microscopeName = MicroscopeUtils.GetMicNameFromFC2FullName(DF2LibCamera.Name);
            this.FullName = microscopeName.FCProFullName;
            this.ShortName = microscopeName.FCProShortName;
            this.FC2ShortName = microscopeName.FC2ShortName;
            this.MicroscopeType = MicroscopeUtils.GetEnumFromFC2ShortName(this.FC2ShortName);
            this.SerialNumber = DF2LibCamera.SerialNumber;
            if (String.IsNullOrEmpty(this.SerialNumber))
            {
                this.SerialNumber = "Unknown";
            }

            this.Sensor = DF2LibCamera.Sensor;
            // Autofocus support is inferred only from the camera implementing IAutoFocus. Such
            // cameras are shown under the autofocus short name instead.
            this.SupportsAutoFocus = DF2LibCamera is IAutoFocus;
            if (this.SupportsAutoFocus == true)
            {
                MicroscopeBase.Logger.InfoFormat("Camera Supports Autofocus - Changing name from {0} to {1}", this.ShortName, microscopeName.AutoFocusShortName);
                this.ShortName = microscopeName.AutoFocusShortName;
            }

            if (Sensor == FIVE_MEGAPIXEL_SENSOR)
            {
                // The tracker is sized for a full 1280x960 frame; the last argument is its pixel
                // count, 1228800.
                _fiberCenter = new FiberCenter(1280, 960, 1, 1280 * 960);

                // Each known microscope type selects a five-megapixel optics profile. Types not
                // listed leave InitFocus uncalled here.
                switch (MicroscopeType)
                {
                    case MicroscopeType.FBP:
                        InitFocus(CLibFocusSupportedOptics.Probe_Legacy);
                        break;
                    case MicroscopeType.FBPi:
                        InitFocus(CLibFocusSupportedOptics.Probe_SCF);
                        break;
                    case MicroscopeType.FV:
                        InitFocus(CLibFocusSupportedOptics.Benchtop_400X);
                        break;
                    case MicroscopeType.FV400XL:
                        InitFocus(CLibFocusSupportedOptics.Benchtop_400X_LONG);
                        break;
                    case MicroscopeType.FV200X:
                        InitFocus(CLibFocusSupportedOptics.Benchtop_200X);
                        break;
                    case MicroscopeType.FV80X:
                        InitFocus(CLibFocusSupportedOptics.Benchtop_80X);
                        break;
                }

                // 3/16 of 1280 is 240 pixels. This equals SetViewCenter's formula (XCenter - 400)
                // / 1280 when the camera reports an XCenter of 640.
                PanX = 3d / 16d;
                PanY = 3d / 16d;
            }
            else
            {
                // Sensors other than five-megapixel use a 640x480 tracker and the AB optics
                // variants, except FBPi, which shares Probe_SCF with the other branch.
                _fiberCenter = new FiberCenter(640, 480, 1, 640 * 480);

                switch (MicroscopeType)
                {
                    case MicroscopeType.FBP:
                        InitFocus(CLibFocusSupportedOptics.Probe_Legacy_AB);
                        break;
                    case MicroscopeType.FBPi:
                        InitFocus(CLibFocusSupportedOptics.Probe_SCF);
                        break;
                    case MicroscopeType.FV:
                        InitFocus(CLibFocusSupportedOptics.Benchtop_AB_400X);
                        break;
                    case MicroscopeType.FV400XL:
                        InitFocus(CLibFocusSupportedOptics.Benchtop_AB_400X_LONG);
                        break;
                    case MicroscopeType.FV200X:
                        InitFocus(CLibFocusSupportedOptics.Benchtop_AB_200X);
                        break;
                    case MicroscopeType.FV80X:
                        InitFocus(CLibFocusSupportedOptics.Benchtop_AB_80X);
                        break;
                }

                // Matches SetViewCenter for a centered circle: XCenter 0.5 gives xPosition 320,
                // and (320 - 160) / 640 = 0.25.
                PanX = 1d / 4d;
                PanY = 1d / 4d;
            }

            this.SupportsInspection = true;
            this.SupportsSpatialCalibration = this.SupportsLightingCalibration = true;
            this.SupportsAutoCenter = true;
            this.SupportsMagnificationChange = true;
            this.LightingCalSupport = LightingCalSupport.AllLightingValues;

            this.isLiveVideo = true;

            // This cast decides whether the five-megapixel frame-size, zoom and PutCenter calls
            // are available.
            highResCamera = DF2LibCamera as DirectFiber2Lib.IHighResolutionCamera;

            this.nativeWindow = new NativeWindowImpl();
            // Window messages from the camera reach WndProc through this callback.
            this.nativeWindow.WndProcCallback = WndProc;

            // m_suspendCamMsgs starts false, so a lone call with false would be a no-op.
            // Suspending first (drains set to 0, no cookie to unadvise) makes the following false
            // call attach the drains and advise events.
            this.SuspendCameraMessages(true);
            this.SuspendCameraMessages(false);

            // The camera Owner is the hidden window handle truncated to 32 bits. The constructor
            // rejected cameras whose Owner was already non-zero.
            DF2LibCamera.Owner = this.nativeWindow.Handle.ToInt32();

            grabStillFrameTimer = new System.Timers.Timer(2000D);
            grabStillFrameTimer.AutoReset = false;
            // The timer fires on a pool thread, so the capture is queued asynchronously to the
            // dispatcher rather than run there.
            grabStillFrameTimer.Elapsed += (o, e) => { ThreadMarshaller.DispatcherBeginInvoke(new Action(() => { this.LastCapturedImage = this.Capture(false); })); };
            endManualFocusTimer = new System.Timers.Timer(500D);
            endManualFocusTimer.AutoReset = false;
            // Unlike the capture timer, this marshals synchronously, so the Elapsed thread waits
            // until the buttons are reattached.
            endManualFocusTimer.Elapsed += (o, e) => { ThreadMarshaller.Invoke(new Action(() => { this.SuspendCameraButtons(false); })); };

            this.IsFiberTrackingEnabled = true;

            // Live-video watchdog interval set to two seconds. Capture and RunAutoFocus stop this
            // timer.
            _liveVidWatchdogTimer.Interval = 2000D;
        }

        /// <summary>
        /// Resolution is set before StartAcquire, while sensitivity, lighting and auto-center state
        /// are applied after it. Messages are then resumed and the startup frames are discarded.
        /// </summary>
        protected override void OnStartVideoImpl()
        {
            this._DelayBeforeCapture = true;
            this.UpdateResolution();
            DF2LibCamera.StartAcquire();
            this.UpdateSensitivity();
            this.UpdateLighting();
            this.UpdateIsAutoCenterActive();
            this.SuspendCameraMessages(false);
            // OnReceiveImage pre-decrements the counter: with 15, frames 1 to 14 are dropped and
            // frame 15 is the first decoded. autoCenterTimer_Tick also idles until the count
            // reaches 0.
            this.IgnoreFrames = 15;
            this.SuspendAutoCenter(false);
            // Blocks until a frame arrives or about one second passes; the result is ignored.
            WaitForFrame();
        }

        protected override void OnStopVideo()
        {
            // The next Capture will sleep before grabbing, and auto-center and camera messages are
            // quiesced around StopAcquire.
            this._DelayBeforeCapture = true;
            this.SuspendAutoCenter(true);
            DF2LibCamera.StopAcquire();
            this.SuspendCameraMessages(true);
        }

        protected override void OnStandby()
        {
            this.SuspendAutoCenter(true);
        }

        /// <summary>
        /// Set after start, stop, magnification changes and failed captures, and cleared after a
        /// successful grab. Back-to-back captures therefore skip the 300 ms sleep.
        /// </summary>
        private bool _DelayBeforeCapture = true;

        /// <summary>
        /// Grabs a still synchronously and returns null, after logging, on any failure, including
        /// four empty grabs. A successful result is also stored in LastCapturedImage. The whole
        /// method holds _lockCenterCapture, so it cannot interleave with auto-centering or
        /// SetViewCenter.
        /// </summary>
        public override MicroscopeFrameData Capture(bool findHole)
        {
            ComMicroscopeFrameData imageData = new ComMicroscopeFrameData();

            lock (_lockCenterCapture)
            {
                // Pending window messages are processed before the lock-held grab begins.
                Application.DoEvents(); // Service windows messages.
                try
                {
                    _liveVidWatchdogTimer.Stop();

                    FiberLib.IPictureEx grabPic = null;
                    // Up to four attempts. With the delay flag set, each attempt sleeps 300 ms
                    // first, so the sleeps alone can total 1.2 s.
                    int MAXRETRIES = 4;
                    for (int i = 0; i < MAXRETRIES; i++)
                    {
                        if (_DelayBeforeCapture == true)
                        {
                            // First grab usually fails without delay
                            PseudoWaitHandle.Sleep(COM_SLEEP_DELAY);

                            Application.DoEvents(); // Service windows messages.

                        }
                        grabPic = DF2LibCamera.Grab() as FiberLib.IPictureEx;
                        if (grabPic != null)
                        {
                            break;
                        }
                    }

                    // After four null grabs the delay flag is re-armed for the next call, and the
                    // thrown exception lands in the catch below, which returns null.
                    if (grabPic == null)
                    {
                        _DelayBeforeCapture = true;
                        throw new NullReferenceException("grabPic is null!");
                    }

                    _DelayBeforeCapture = false;

                    int imageWidth = grabPic.Width;
                    int imageHeight = grabPic.Height;
                    // Decoded as a still (isLiveVideo false). The COM picture is kept so
                    // ReduceImageData can also build a reduced COM image.
                    imageData = GetImageData(grabPic, false);
                    imageData.ComImage = grabPic;
                    // Five-megapixel low-magnification stills are halved by 2x2 averaging; for
                    // example, a 1024x768 grab becomes 512x384.
                    if (highResCamera != null && this.magnification == MagnificationType.Low && this.Sensor == FIVE_MEGAPIXEL_SENSOR)
                    {
                        imageData = this.ReduceImageData(imageData, MagnificationType.Low);
                    }

                    // Fiber tracking runs only when requested. FiberCircle otherwise keeps
                    // whatever ComMicroscopeFrameData holds by default.
                    if (findHole)
                    {
                        imageData.Metadata.FiberCircle = this._fiberCenter.Track(imageData, this.Profile);
                    }
                    imageData.Metadata.FocusQuality = FocusQuality;
                    imageData.Metadata.FocusHighWaterMark = FocusQualityMax;
                    imageData.Metadata.FocusRegion = FocusQualityRegion;
                    // Records the grab's own dimensions, taken before any reduction, so a halved
                    // image still reports its source size.
                    imageData.Metadata.CaptureFrameSize = new Size(imageWidth, imageHeight);
                    imageData.Metadata.Magnification = this.magnification;
                    // For five-megapixel low-magnification stills this is double the calibrated
                    // value, which matches the halved pixel grid.
                    imageData.Metadata.MicronsPerPixel = this.GetMicronsPerPixel(magnification, false);
                    imageData.Metadata.MicroscopeType = this.MicroscopeType;
                    imageData.Metadata.MicroscopeFullName = this.FullName;
                    imageData.Metadata.MicroscopeSensor = this.Sensor;
                    this.LastCapturedImage = (ComMicroscopeFrameData)imageData;
                }
                catch (Exception e)
                {
                    MicroscopeBase.Logger.Error("Unable to grab image from camera.", e);
                    imageData = null;
                }
            }
            return imageData;

        }

        /// <summary>
        /// Performs a manual-focus step on the focus motor.
        /// </summary>
        /// <param name="steps"> The number of steps to move.  Can be positive or negative.
        /// </param>

        public override void MoveFocusMotor(int steps)
        {
            // Manual focus steps detach the camera buttons. endManualFocusTimer reattaches them
            // 500 ms after the latest step. Cameras without IAutoFocus do nothing, but the event
            // is still raised with ErrorCode.None. COM failures become autofocus error codes in
            // the event instead of being thrown.
            ErrorCode ec = ErrorCode.None;
            this.SuspendCameraButtons(true);
            try
            {
                IAutoFocus autoFocusCamera = DF2LibCamera as IAutoFocus;
                if (autoFocusCamera != null)
                {
                    autoFocusCamera.StepFocus(steps);
                }
            }
            catch (COMException e)
            {
                switch (e.ErrorCode)
                {
                    case (int)FIBERLIB_ERROR_CODES.FL_E_AUTOFOCUS_NO_POWER:
                        ec = ErrorCode.AutoFocus_NoPower;
                        break;
                    case (int)FIBERLIB_ERROR_CODES.FL_E_AUTOFOCUS_LOW_CONTRAST:
                        ec = ErrorCode.AutoFocus_LowContrast;
                        break;
                    case (int)FIBERLIB_ERROR_CODES.FL_E_AUTOFOCUS_NO_MOTOR:
                        ec = ErrorCode.AutoFocus_NoMotorDefined;
                        break;
                    case (int)FIBERLIB_ERROR_CODES.FL_E_CONNECTION_PROBLEMS:
                        ec = ErrorCode.AutoFocus_ConnectionProblems;
                        break;
                    default:
                        ec = ErrorCode.AutoFocus_NoFocus;
                        break;
                }
            }
            finally
            {
                // Stopping before Start restarts the countdown, so each step pushes button
                // reattachment another 500 ms out.
                if (this.endManualFocusTimer.Enabled)
                    this.endManualFocusTimer.Stop();
                this.endManualFocusTimer.Start();
                this.m_lastManualFocusTime = DateTime.Now;
                this.RaiseAutoFocusEvent(AutoFocusEventType.ManualFocusStep, ec);
            }

        }
        /// <summary>
        /// Fiber-insertion checking is turned off while the camera's own dialog is shown under the
        /// hidden window, and the previous setting is put back after Show returns.
        /// </summary>
        public override void ShowAdvancedDialog()
        {
            bool currentCheckFiberIsInsertionSetting = this.isCheckFiberInsertionEnabled;
            this.isCheckFiberInsertionEnabled = false;
            this.DF2LibCamera.Show(this.nativeWindow.Handle.ToInt32());
            this.isCheckFiberInsertionEnabled = currentCheckFiberIsInsertionSetting;
        }

        protected override void OnIsConnectedChanged()
        {
        }

        /// <summary>
        /// Without a calibration the value defaults to 0.5. For the five-megapixel sensor,
        /// low-magnification stills double it, so a calibration of 0.25 gives 0.5. Other sensors
        /// ignore this local value and defer entirely to the base implementation.
        /// </summary>
        public override double GetMicronsPerPixel(MagnificationType mag, bool isLiveVideo)
        {
            double actualMicronsPerPixel = 0.5;
            if (this.Calibration != null)
                actualMicronsPerPixel = this.Calibration.MicronsPerPixel;
            if (this.Sensor == FIVE_MEGAPIXEL_SENSOR)
            {
                if (!isLiveVideo && mag == MagnificationType.Low)
                {
                    actualMicronsPerPixel = actualMicronsPerPixel * 2;
                }
            }
            else
            {
                actualMicronsPerPixel = base.GetMicronsPerPixel(mag, isLiveVideo);
            }
            return actualMicronsPerPixel;
        }

        internal void SuspendAutoCenter(bool suspend)
        {
            // Only sets the flag. autoCenterTimer_Tick reads it and returns early while it is
            // true.
            this.m_isAutoCenterSuspended = suspend;
        }

        /// <summary>
        /// Toggling is guarded by m_suspendCamMsgs, so repeated calls with the same value do
        /// nothing. SuspendCameraButtons keeps its own flag.
        /// </summary>
        internal void SuspendCameraMessages(bool suspend)
        {
            // The flag is written before the COM calls, and COM errors are only logged. A failing
            // call therefore leaves the flag in its new state.
            try
            {
                if (this.m_suspendCamMsgs != suspend)
                {
                    this.m_suspendCamMsgs = suspend;
                    if (suspend == true)
                    {
                        // Suspending detaches both drains with handle 0 and ends the event
                        // connection if one is advised.
                        this.RegHandleForCamEvents(0);
                        this.RegHandleForCamMessages(0);
                        if (this.m_CameraEventCookie != 0)
                        {
                            DF2LibCamera.UnadviseCameraEvents(this.m_CameraEventCookie);
                            this.m_CameraEventCookie = 0;
                        }
                    }
                    else
                    {
                        // On resume, the button drain comes back only if SuspendCameraButtons has
                        // not separately detached it. The message drain and event advice are
                        // always restored.
                        if (this.m_suspendCamButtons == false)
                            this.RegHandleForCamEvents(nativeWindow.Handle.ToInt32());
                        this.RegHandleForCamMessages(nativeWindow.Handle.ToInt32());
                        this.m_CameraEventCookie = DF2LibCamera.AdviseCameraEvents(this);
                    }
                }
            }
            catch (COMException e)
            {
                MicroscopeBase.Logger.Error("SuspendCameraMessages", e);
            }
        }

        /// <summary>
        /// Uses its own flag, separate from m_suspendCamMsgs; the button drain is restored only
        /// when camera messages are not suspended.
        /// </summary>
        internal void SuspendCameraButtons(bool suspend)
        {
            // The new state is recorded even when the drain is not reattached, so a later
            // SuspendCameraMessages(false) restores the button drain.
            if (this.m_suspendCamButtons != suspend)
            {
                this.m_suspendCamButtons = suspend;
                if (suspend == true)
                {
                    this.RegHandleForCamEvents(0);
                }
                else if (this.m_suspendCamMsgs == false)
                {
                    this.RegHandleForCamEvents(nativeWindow.Handle.ToInt32());
                }
            }
        }

        /// <summary>
        /// Runs only when autofocus is supported and video is on, and returns false otherwise with
        /// no events raised. When it runs it returns true even if the camera failed; the failure
        /// travels in the AutoFocusFinished event's error code. Messages and auto-center are
        /// suspended during the run and resumed in the finally block.
        /// </summary>
        public override bool RunAutoFocus()
        {
            if (this.SupportsAutoFocus
                && this.VideoState.IsOn() == true)
            {
                this._liveVidWatchdogTimer.Stop();
                this.RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusStarted, ErrorCode.None);
                this.SuspendCameraMessages(true);
                this.SuspendAutoCenter(true);
                // Autofocus uses its own sensitivity entry, keyed by the short name, the fiber
                // type (Simplex without a calibration) and the sensor.
                SensitivityInfo autoFocusSens = SensitivityUtils.GetSensitivityForAutoFocus(
                        MicroscopeUtils.GetFC2ShortName(this.MicroscopeType),
                        FiberTypeUtils.GetName(this.Calibration != null ? this.Calibration.FiberType : FiberType.Simplex),
                        this.Sensor);

                ErrorCode ec = ErrorCode.None;

                try
                {
                    // The cast cannot be null here, because SupportsAutoFocus was set from the
                    // camera implementing IAutoFocus.
                    IAutoFocus autoFocusCamera = DF2LibCamera as IAutoFocus;
                    autoFocusCamera.RunAutoFocus(autoFocusSens.LiveExposure, autoFocusSens.Gain);
                }
                catch (COMException e)
                {
                    switch (e.ErrorCode)
                    {
                        case (int)FIBERLIB_ERROR_CODES.FL_E_AUTOFOCUS_NO_POWER:
                            ec = ErrorCode.AutoFocus_NoPower;
                            break;
                        case (int)FIBERLIB_ERROR_CODES.FL_E_AUTOFOCUS_LOW_CONTRAST:
                            ec = ErrorCode.AutoFocus_LowContrast;
                            break;
                        case (int)FIBERLIB_ERROR_CODES.FL_E_AUTOFOCUS_NO_MOTOR:
                            ec = ErrorCode.AutoFocus_NoMotorDefined;
                            break;
                        case (int)FIBERLIB_ERROR_CODES.FL_E_CONNECTION_PROBLEMS:
                            ec = ErrorCode.AutoFocus_ConnectionProblems;
                            break;
                        default:
                            ec = ErrorCode.AutoFocus_NoFocus;
                            break;
                    }
                }
                finally
                {
                    this.SuspendCameraMessages(false);
                    this.SuspendAutoCenter(false);
                    this.RaiseAutoFocusEvent(AutoFocusEventType.AutoFocusFinished, ec);
                    // The watchdog stopped at the start is restarted whatever the outcome.
                    this._liveVidWatchdogTimer.Start();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the camera's manual exposure through a ref argument, starting at 0. Setting it
        /// switches the camera to manual exposure at that value and raises PropertyChanged.
        /// </summary>
        public override double Exposure
        {
            get
            {
                double camExposure = 0;
                this.DF2LibCamera.GetManualExposure(ref camExposure);
                return camExposure;
            }
            set
            {
                this.DF2LibCamera.EnableManualExposure(value);
                this.NotifyPropertyChanged("Exposure");
            }
        }

        /// <summary>
        /// Fixed increment for exposure adjustment.
        /// </summary>
        public override double ExposureStep
        {
            get { return 0.1D; }
        }

        /// <summary>
        /// Messages stay suspended while the resolution switches. The cached center-tracking frame
        /// is cleared so auto-center never measures a frame of the old size. With IgnoreFrames at
        /// 6, frames 1 to 5 are dropped. In lighting calibration mode the calibrated lighting is
        /// left alone.
        /// </summary>
        protected override void OnMagnificationChangedImpl()
        {
            this._DelayBeforeCapture = true;
            this.SuspendCameraMessages(true);
            this.UpdateResolution();
            if (this.inLightingCalMode == false)
            {
                this.UpdateSensitivity();
                this.UpdateLighting();
                this.UpdateIsAutoCenterActive();
            }
            lock (lastLiveFrameLock)
            {
                this._lastLiveFrame = null;
            }
            this.SuspendCameraMessages(false);
            this.IgnoreFrames = 6;
        }

        /// <summary>
        /// Leaving live video takes a still immediately and stores it. Returning to live reapplies
        /// lighting and re-enables auto-center. Both are skipped during lighting calibration.
        /// </summary>
        protected override void OnIsLiveVideoChanged()
        {
            if (this.inLightingCalMode == false)
            {
                if (this.isLiveVideo == true)
                {
                    this.UpdateLighting();
                    this.SuspendAutoCenter(false);
                }
                else
                {
                    this.SuspendAutoCenter(true);
                    this.LastCapturedImage = (ComMicroscopeFrameData)this.Capture(false);
                }
            }
        }

        protected override void OnIsAutoCenterOnChanged()
        {
            this.UpdateIsAutoCenterActive();
        }

        /// <summary>
        /// Auto-center is active only when it is switched on, the view is at high magnification and
        /// the fiber type allows it. A change here toggles m_autoCenterTimer through
        /// OnIsAutoCenterActiveChanged.
        /// </summary>
        private void UpdateIsAutoCenterActive()
        {
            this.IsAutoCenterActive = this.IsAutoCenterOn == true &&
                this.magnification == MagnificationType.High &&
                this.IsFiberTypeValidForAutoCenter(this.FiberInfo.FiberType);
        }

        /// <summary>
        /// Jewel and BallLens fibers are excluded from auto-centering, and every other type is
        /// allowed.
        /// </summary>
        protected bool IsFiberTypeValidForAutoCenter(FiberType fiberType)
        {
            switch (fiberType)
            {
                case FiberType.Jewel:
                case FiberType.BallLens:
                    return false;
                default:
                    return true;
            }
        }

        protected override void OnIsAutoCenterActiveChanged()
        {
            this.m_autoCenterTimer.Enabled = this.IsAutoCenterActive;
        }

        protected override void OnProfileChangedImpl()
        {
        }

        /// <summary>
        /// A cleared calibration leaves the camera settings as they are. A new one reapplies
        /// sensitivity, lighting and auto-center state.
        /// </summary>
        protected override void OnCalibrationChangedImpl()
        {
            if (this.calibration != null)
            {
                this.UpdateSensitivity();
                this.UpdateLighting();
                this.UpdateIsAutoCenterActive();
            }
        }

        protected override void OnLastCapturedImageChanged()
        {
        }

        protected override void OnIsCheckFiberInsertiontEnabledChanged()
        {
        }

        /// <summary>
        /// Switches to high magnification and the calibrated still exposure, so Calibration must
        /// not be null. On high-resolution cameras it then waits for the camera to finish the
        /// request.
        /// </summary>
        public override void SetupHighMagInspection()
        {
            GoHighMag();
            this.Exposure = this.Calibration.HighMagExposureStill;
            if (this.highResCamera != null)
            {
                this.highResCamera.WaitCameraRequestComplete();
            }
        }

        /// <summary>
        /// On high-resolution cameras it waits before switching and again after setting exposure,
        /// so the frame-size change and exposure request are not overlapped.
        /// </summary>
        public override void SetupLowMagInspection()
        {
            if (this.highResCamera != null)
            {
                this.highResCamera.WaitCameraRequestComplete();
            }
            GoLowMag();
            this.Exposure = this.Calibration.LowMagExposureStill;
            if (this.highResCamera != null)
            {
                this.highResCamera.WaitCameraRequestComplete();
            }
        }

        protected override void OnCalibrationModeChanged()
        {
        }

        public override void EnterLightingCalMode()
        {
            base.EnterLightingCalMode();
            this.inLightingCalMode = true;
        }

        /// <summary>
        /// Settings are reapplied only if this class actually entered the mode, so an unmatched
        /// exit changes nothing beyond the base call.
        /// </summary>
        public override void ExitLightingCalMode()
        {
            base.ExitLightingCalMode();
            if (this.inLightingCalMode == true)
            {
                this.inLightingCalMode = false;
                this.UpdateSensitivity();
                this.UpdateLighting();
                this.UpdateIsAutoCenterActive();
            }
        }

        /// <summary>
        /// Copies a COM picture into a managed byte buffer and sets its size, stride, pixel format,
        /// orientation, microns-per-pixel, pan and histogram. Dimensions yields nSize1stDim, used
        /// here as bytes per pixel, along with the width (dimensions) and height (planes). VPA
        /// fills ptrFrameBuffer with the address of the pixels. The pointer-sized block in
        /// frameMalloc, written with IntPtr.Zero, is always freed in finally.
        /// </summary>
        private ComMicroscopeFrameData GetImageData(FiberLib.IPictureEx pic, Boolean isLiveVideo)
        {
            ComMicroscopeFrameData imageData = new ComMicroscopeFrameData();

            FiberLib.IImageVPA imageVPA = pic as FiberLib.IImageVPA;

            IntPtr ptrFrame = System.IntPtr.Zero;
            IntPtr ptrFrameBuffer = System.IntPtr.Zero;
            IntPtr frameMalloc = System.IntPtr.Zero;

            try
            {
                int nSize1stDim = 0;
                int dimensions = 0;
                int planes = 0;
                int depth = 0;

                imageVPA.Dimensions(ref nSize1stDim, ref dimensions, ref planes);
                imageVPA.DataType(0, ref depth);

                // LiveFrameSize is updated even when decoding a still.
                this.LiveFrameSize = new Size(dimensions, planes);

                frameMalloc = Marshal.AllocHGlobal(Marshal.SizeOf(ptrFrame));
                Marshal.WriteIntPtr(frameMalloc, ptrFrame);
                imageVPA.VPA(nSize1stDim - 1, ref ptrFrameBuffer, frameMalloc);

                imageData.Width = dimensions;
                imageData.Height = planes;
                // For example, a 3-byte 640-wide picture has a stride of 1920 and a 921600-byte
                // buffer for 480 rows.
                imageData.Stride = nSize1stDim * dimensions;
                imageData.ImageBytes = new byte[imageData.Stride * planes];
                Marshal.Copy(ptrFrameBuffer, imageData.ImageBytes, 0, imageData.ImageBytes.Length);

                // Three-byte pixels are cut to one byte each, so 1920-byte rows become 640. Values
                // other than 1 or 3 leave PixelFormat as constructed.
                switch (nSize1stDim)
                {
                    case 1:
                        imageData.PixelFormat = PixelFormat.Format8bppIndexedMonochrom;
                        break;
                    case 3:
                        imageData.PixelFormat = PixelFormat.Format8bppIndexedMonochrom;
                        imageData.ImageBytes = this.ReduceTo8bitIndexed(imageData.ImageBytes);
                        imageData.Stride = dimensions;
                        break;
                }

                FlipImage(imageData);

                imageData.Metadata.MicronsPerPixel = GetMicronsPerPixel(this.Magnification, isLiveVideo);
                // Pan is copied only for images IsImageHighMag accepts. Other images keep the
                // default pan.
                if (this.IsImageHighMag(imageData, isLiveVideo))
                {
                    imageData.PanX = this.PanX;
                    imageData.PanY = this.PanY;
                }

                this.SetHistogram(imageData);
            }
            finally
            {
                if (frameMalloc != System.IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(frameMalloc);
                }
            }
            return imageData;
        }

        /// <summary>
        /// Keeps the first byte of every 3-byte group. For example, bytes at indices 0, 3 and 6 of
        /// a 9-byte buffer form a 3-byte result.
        /// </summary>
        private byte[] ReduceTo8bitIndexed(byte[] img)
        {
            byte[] indexed8bitBuffer = new byte[img.Length / 3];

            for (int i = 0; i < img.Length; i += 3)
            {
                indexed8bitBuffer[i / 3] = img[i];
            }

            return indexed8bitBuffer;
        }

        /// <summary>
        /// Only the OV9120 sensor is flipped vertically by reversing row order. With Height 480,
        /// row 479 is copied first. On an exception the error is logged and the image is left
        /// unflipped.
        /// </summary>
        private void FlipImage(MicroscopeFrameData imageData)
        {
            if (this.Sensor == "OV9120")
            {
                try
                {
                    byte[] ReverseImageScanlines = new byte[imageData.ImageBytes.Length];
                    int revImageIndex = 0;
                    for (int sl = imageData.Height - 1; sl >= 0; sl--)
                    {
                        Array.ConstrainedCopy(
                            imageData.ImageBytes,
                            imageData.Stride * sl,
                            ReverseImageScanlines,
                            revImageIndex,
                            imageData.Stride);
                        revImageIndex += imageData.Stride;
                    }

                    imageData.ImageBytes = ReverseImageScanlines;
                }
                catch (Exception e)
                {
                    MicroscopeBase.Logger.Error(e.Message, e);
                }
            }
        }

        /// <summary>
        /// High magnification maps to the 1280x960 resolution and every other magnification to
        /// 640x480.
        /// </summary>
        private void UpdateResolution()
        {
            ExtendedResolutionType resType = (this.magnification == MagnificationType.High ? ExtendedResolutionType.Res1280x960 : ExtendedResolutionType.Res640x480);
            this.UpdateResolution(resType);
        }

        /// <summary>
        /// Five-megapixel cameras with the high-resolution interface translate the request into a
        /// frame-size and zoom pair. All other cameras take the enum directly through Resolution.
        /// </summary>
        private void UpdateResolution(ExtendedResolutionType resType)
        {
            if (this.Sensor == FIVE_MEGAPIXEL_SENSOR && highResCamera != null)
            {
                if (resType == ExtendedResolutionType.Res1280x960)
                {
                    highResCamera.PutFrameSizeAndZoom(FIVEMP_HIGHMAG_FRAMESIZE, FIVEMP_HIGHMAG_ZOOM);

                }
                else
                {
                    highResCamera.PutFrameSizeAndZoom(FIVEMP_LOWMAG_FRAMESIZE, FIVEMP_LOWMAG_ZOOM);
                }
            }
            else
            {
                this.DF2LibCamera.Resolution = resType;
            }
        }

        /// <summary>
        /// Looks up sensitivity using the fixed interface name "USB2", the sensor, the short name,
        /// the fiber type (Simplex when uncalibrated) and the magnification name. It only stores
        /// the result; UpdateLighting applies it.
        /// </summary>
        private void UpdateSensitivity()
        {
            FiberType fType = FiberType.Simplex;
            if (this.Calibration != null)
            {
                fType = this.Calibration.FiberType;
            }

            m_sensitivity = SensitivityUtils.GetSensitivity(
                "USB2",
                Sensor,
                MicroscopeUtils.GetFC2ShortName(this.MicroscopeType),
                FiberTypeUtils.GetName(fType),
                this.magnification.ToString());
        }

        /// <summary>
        /// Always runs on the marshaller's thread, synchronously re-entering itself there. It needs
        /// a calibration, a sensitivity entry and a camera. A calibration gain above 0 overrides
        /// the sensitivity gain. Exposure is the calibrated live value for the current
        /// magnification and is set through the Exposure property, which raises PropertyChanged.
        /// </summary>
        private void UpdateLighting()
        {
            if (_threadMarshaller.IsInvokeRequired())
            {
                this._threadMarshaller.Invoke(new Action(UpdateLighting));
                return;
            }

            if (this.calibration != null && this.m_sensitivity != null && this.DF2LibCamera != null)
            {
                this.DF2LibCamera.Brightness = this.m_sensitivity.Brightness;
                this.DF2LibCamera.Contrast = this.m_sensitivity.Contrast;

                double gainToUse = this.calibration.Gain > 0 ? this.calibration.Gain : this.m_sensitivity.Gain;
                this.DF2LibCamera.EnableManualGain(gainToUse);

                double exposureToUse = 0;
                if (this.Magnification == MagnificationType.High)
                {
                    exposureToUse = this.Calibration.HighMagExposureLive;
                }
                else
                {
                    exposureToUse = this.Calibration.LowMagExposureLive;
                }

                this.Exposure = exposureToUse;
            }
        }

        /// <summary>
        /// Turns the camera's window messages into ButtonPressed events. Any other message is
        /// ignored.
        /// </summary>
        private void WndProc(ref Message message)
        {
            switch (message.Msg)
            {
                case FCP_CAMERA_ADV_CAPTURE:
                    {
                        IntPtr wParam = message.WParam;
                        bool pressCaptureBtn = (wParam.ToInt32() & BIT_MASK_BTN_CAPTURE) == BIT_MASK_BTN_CAPTURE;
                        bool pressFocusBtn = (message.WParam.ToInt32() & BIT_MASK_BTN_FOCUS) == BIT_MASK_BTN_FOCUS;
                        MicroscopeBase.Logger.DebugFormat("Camera button pressed. Cap: {0}, Focus: {1}", pressCaptureBtn, pressFocusBtn);
                        this.RaiseButtonPressedEvent(this, new ButtonEventArgs(pressFocusBtn, pressCaptureBtn));
                        break;
                    }
                // The focus message is reported with capture set and focus clear, the same as a
                // capture-only press, matching the logged values.
                case FCP_CAMERA_ADV_FOCUS:
                    {
                        MicroscopeBase.Logger.DebugFormat("Camera button pressed. Cap: {0}, Focus: {1}", true, false);
                        this.RaiseButtonPressedEvent(this, new ButtonEventArgs(false, true));
                        break;
                    }
            }
        }

        /// <summary>
        /// Autofocus cameras are addressed through their ICaptureFocusButtons drain, and others
        /// through ICaptureButton if they have it. Handle 0 detaches the drain. A camera with
        /// neither interface is left untouched.
        /// </summary>
        private void RegHandleForCamEvents(int handle)
        {
            if (this.DF2LibCamera is IAutoFocus)
            {
                ((ICaptureFocusButtons)DF2LibCamera).CaptureFocusButtonsDrain = handle;
            }
            else if (this.DF2LibCamera is ICaptureButton)
            {
                ((ICaptureButton)DF2LibCamera).CaptureButtonDrain = handle;
            }
        }

        /// <summary>
        /// UCam2Lib's high-resolution interface is checked before DirectFiber2Lib's, and only one
        /// message drain is set.
        /// </summary>
        private void RegHandleForCamMessages(int handle)
        {
            if (this.DF2LibCamera is UCam2Lib.IHighResolutionCamera)
            {
                ((UCam2Lib.IHighResolutionCamera)this.DF2LibCamera).MessageDrain = handle;
            }
            else if (this.DF2LibCamera is DirectFiber2Lib.IHighResolutionCamera)
            {
                ((DirectFiber2Lib.IHighResolutionCamera)this.DF2LibCamera).MessageDrain = handle;
            }
        }



        protected override void autoCenterTimer_Tick(object sender, ElapsedEventArgs e)
        {
            // Ticks are skipped while auto-center is suspended or frames are still being
            // ignored; either condition alone stops the tick.
            if (this.m_isAutoCenterSuspended == true || this.IgnoreFrames > 0) return;

            // The timer fires on a pool thread, so the check is queued asynchronously to the
            // dispatcher thread.
            if (ThreadMarshaller.IsInvokeRequired())
            {
                ThreadMarshaller.DispatcherBeginInvoke(new Action(() => { this.CheckLiveAutoCenter(); }));
                return;
            }
            else
            {
                this.CheckLiveAutoCenter();
            }
        }

        /// <summary>
        /// Monitor locks are re-entrant on the thread that holds them, so _lockCenterCapture alone
        /// cannot stop a nested call on that thread; _isCentering does. The lock is static, so it
        /// is shared by all instances.
        /// </summary>
        bool _isCentering;
        private static object _lockCenterCapture = new object();
        /// <summary>
        /// Does nothing until the tracker knows a center. Sensors other than five-megapixel first
        /// drop to low magnification if no frame arrived within 250 ms. A found circle recenters
        /// the view; failing that, sustained brightness without a circle at high magnification
        /// triggers recovery.
        /// </summary>
        private void CheckLiveAutoCenter()
        {
            lock (_lockCenterCapture)
            {
                if (_fiberCenter.Known())
                {

                    try
                    {
                        if (_isCentering)
                            return;

                        _isCentering = true;

                        if (this.Sensor != ComMicroscope.FIVE_MEGAPIXEL_SENSOR)
                        {
                            if ((DateTime.Now - this._lastLiveFrameTime).TotalMilliseconds > 250)
                            {
                                MicroscopeBase.Logger.DebugFormat("AutoRecover: No frames received for {0} millseconds", (DateTime.Now - this._lastLiveFrameTime).TotalMilliseconds);

                                this.AutoCenterRecover();
                                return;
                            }
                        }
                        FiberCircle circle = null;

                        lock (lastLiveFrameLock)
                        {
                            if (this.LastLiveFrame != null)
                                circle = this._fiberCenter.Last(this.LastLiveFrame);
                        }
                        if (circle != null)
                        {
                            // Finding a circle resets the brightness history, so recovery needs
                            // two consecutive bright misses.
                            m_PrevAutoCenterBrightCount = 0;
                            int xLocation = Convert.ToInt32(circle.XCenter + 0.5);
                            int yLocation = Convert.ToInt32(circle.YCenter + 0.5);
                            // The tolerance is 5% of the smaller side. At 640x480 that is 24
                            // pixels, so a center at (350, 240) is 30 pixels off and is
                            // recentered. At low magnification recentering always happens, which
                            // also switches to high magnification.
                            int limit = Math.Min(this.LiveFrameSize.Width, this.LiveFrameSize.Height) * 5 / 100;

                            if (Math.Abs(xLocation - this.LiveFrameSize.Width / 2) > limit || Math.Abs(yLocation - this.LiveFrameSize.Height / 2) > limit || this.Magnification == MagnificationType.Low)
                            {
                                this.SetViewCenter(circle);
                            }
                        }
                        else
                        {
                            // Totals the histogram bins from index 101 to the end of the last live
                            // frame.
                            uint sumUnits = 0;

                            lock (lastLiveFrameLock)
                            {
                                if (this.LastLiveFrame != null)
                                {
                                    uint[] bins = Histogram.GetBins(this.LastLiveFrame.ImageBytes);
                                    for (int i = 101; i < bins.Length; i++)
                                    {
                                        sumUnits = sumUnits + bins[i];
                                    }
                                }
                            }
                            // Recovery needs this tick and the previous one to both exceed 10000,
                            // and is skipped when already at low magnification.
                            if (sumUnits > 10000 && m_PrevAutoCenterBrightCount > 10000 && this.Magnification != MagnificationType.Low)
                            {
                                MicroscopeBase.Logger.Debug("Auto Center: High mag cannot find center switching to Low mag to find fiber.");
                                this.AutoCenterRecover();
                            }
                            this.m_PrevAutoCenterBrightCount = sumUnits;
                        }
                    }
                    catch (Exception ex)
                    {
                        MicroscopeBase.Logger.Error(ex.Message, ex);
                    }
                    finally
                    {
                        _isCentering = false;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only while auto-center is active. It assigns the magnification field directly
        /// rather than the Magnification property, applies the 640x480 resolution and lighting
        /// itself with messages suspended, and drops the cached frame.
        /// </summary>
        private void AutoCenterRecover()
        {
            if (this.IsAutoCenterActive)
            {
                MicroscopeBase.Logger.Debug("AutoCenter Recover.");
                this.magnification = MagnificationType.Low;
                this.SuspendCameraMessages(true);
                this.UpdateResolution(ExtendedResolutionType.Res640x480);
                this.UpdateLighting();
                this.SuspendCameraMessages(false);
                this._lastLiveFrame = null;
            }
        }

        /// <summary>
        /// Compute offset of center of major blob and the origin of the current microscope capture device.
        /// </summary>
        public override void SetViewCenter(FiberCircle center)
        {
            // Clamps the target so zooming stays inside the frame. For a sensor other than
            // five-megapixel, XCenter 0.9 becomes 0.75, giving xPosition 480 and PanX (480 - 160)
            // / 640 = 0.5, the upper end of the 0..0.5 range. For the five-megapixel sensor the
            // clamp puts PutCenter between 400 and 880 horizontally.
            lock (_lockCenterCapture)
            {
                FiberCircle newCenter = _fiberCenter.GetAbsoluteLocation(center);

                if (this.Sensor == ComMicroscope.FIVE_MEGAPIXEL_SENSOR)
                {
                    // Clamp Pan Values to limit extreme pixelation at ExtendedResolutionType.Res1280x960 mag 
                    newCenter.XCenter = Math.Min(Math.Max(newCenter.XCenter, 5D / 16), 11D / 16);
                    newCenter.YCenter = Math.Min(Math.Max(newCenter.YCenter, 5D / 16), 11D / 16);
                }
                else
                {
                    // Clamp Pan Values to limit extreme pixelation at ExtendedResolutionType.Res640x480 mag 
                    newCenter.XCenter = Math.Min(Math.Max(newCenter.XCenter, 1D / 4), 3D / 4);
                    newCenter.YCenter = Math.Min(Math.Max(newCenter.YCenter, 1D / 4), 3D / 4);
                }

                // Window messages are serviced and the code pauses 100 ms before the camera is
                // repositioned, still holding the lock.
                Application.DoEvents();

                PseudoWaitHandle.Sleep(100);

                int xPosition;
                int yPosition;

                // Five-megapixel cameras switch to high magnification before PutCenter, and pan is
                // derived from the center the camera reports after the request completes.
                if (highResCamera != null && this.Sensor == ComMicroscope.FIVE_MEGAPIXEL_SENSOR)
                {
                    if (this.Magnification != MagnificationType.High)
                    {
                        this.Magnification = MagnificationType.High;
                    }

                    xPosition = (int)(newCenter.XCenter * 1280);
                    yPosition = (int)(newCenter.YCenter * 960);

                    highResCamera.PutCenter(xPosition, yPosition);
                    highResCamera.WaitCameraRequestComplete();
                    this.PanX = (this.highResCamera.XCenter - 400) / 1280D;
                    this.PanY = (this.highResCamera.YCenter - 300) / 960D;
                }
                else
                {
                    //Compute the point of interest within the center circle
                    xPosition = (int)(newCenter.XCenter * 640);
                    yPosition = (int)(newCenter.YCenter * 480);

                    this.DF2LibCamera.ZoomIn((int)center.XCenter, (int)center.YCenter);

                    // The pan formula puts the lower clamp bound at 0: 0.25 × 640 = 160, so (160 -
                    // 160) / 640 = 0.
                    this.PanX = (xPosition - 160) / 640D;
                    this.PanY = (yPosition - 120) / 480D;

                    if (this.Magnification != MagnificationType.High)
                    {
                        this.Magnification = MagnificationType.High;
                    }
                }
            }
        }

        /// <summary>
        /// Live-frame callback. It updates frame-rate statistics, drops frames while IgnoreFrames
        /// counts down, decodes the picture, publishes it as LastLiveFrame and signals
        /// frameReceived before checking video state. When video is on, the rest runs on a pool
        /// thread: insertion checks, periodic center-tracking hand-off, focus scoring and a
        /// synchronous UI-thread frame event.
        /// </summary>
        public void OnReceiveImage(object Image)
        {
            if (this.LastLiveFrame != null)
            {
                this._framesPerSecondCounter++;
                this._framesPerSecondAccumulatorMS += (DateTime.Now - this._lastLiveFrameTime).Milliseconds;

                // Once about a second of intervals has accumulated the rate is computed, for
                // example 30 frames over 1000 ms gives 30 fps. Only a higher rate replaces the
                // stored value.
                if (this._framesPerSecondAccumulatorMS >= 1000)
                {
                    double fps = (double)(1000 * this._framesPerSecondCounter) / (double)this._framesPerSecondAccumulatorMS;
                    if (fps > this._framesPerSecond)
                    {
                        this._framesPerSecond = fps;
                    }
                    this._framesPerSecondCounter = 0;
                    this._framesPerSecondAccumulatorMS = 0;
                }
            }
            this._lastLiveFrameTime = DateTime.Now;
            if (this.IgnoreFrames > 0)
            {
                if (--this.IgnoreFrames > 0)
                {
                    return;
                }
            }

            FiberLib.IPictureEx pic = Image as FiberLib.IPictureEx;
            ComMicroscopeFrameData frameData = this.GetImageData(pic, true);

            this.LastLiveFrame = frameData;
            // frameReceived is set even when video is not On, so WaitForFrame can return.
            this.frameReceived.Set();

            if (this.videoState != VideoState.On)
                return;

            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
            {
                if (this.IsCheckFiberInsertionEnabled)
                {
                    // Insertion checks are skipped within 500 ms of a manual focus step.
                    if ((DateTime.Now - this.m_lastManualFocusTime).TotalMilliseconds > 500)
                    {
                        CheckForFiberInsertion(frameData);
                    }
                }
                if (frameData != null)
                {
                    // Only every _centerTrackingRate-th processed frame replaces the tracking
                    // frame and signals requestWaiting. Five-megapixel low-magnification frames
                    // are halved first, as in Capture.
                    if (this._numFramesSinceLastCenterTrack >= this._centerTrackingRate)
                    {
                        lock (lastLiveFrameLock)
                        {
                            ComMicroscopeFrameData t_lastLiveFrame = frameData;
                            if (this.Magnification == MagnificationType.Low
                                && this.Sensor == FIVE_MEGAPIXEL_SENSOR)
                            {
                                t_lastLiveFrame = this.ReduceImageData(frameData, MagnificationType.Low);
                            }
                            this._lastLiveFrame = t_lastLiveFrame;
                            requestWaiting.Set();
                        }
                        this._numFramesSinceLastCenterTrack = 0;
                    }
                    else
                    {
                        this._numFramesSinceLastCenterTrack++;
                    }

                    // Focus is scored inside the last tracked circle when the tracker knows one,
                    // otherwise without a region. The results are stored before the event fires.
                    FocusValue focus = CalculateFocus(frameData, _fiberCenter.Known() ? _fiberCenter.Last(frameData) : null);
                    this.m_CurrentCOMFocusValue = focus.Focus;
                    this.FocusQuality = focus.Focus;
                    this.FocusQualityMax = focus.FocusHW;
                    this.FocusQualityRegion = focus.Region;

                    ThreadMarshaller.Invoke(new Action(() =>
                        {
                            this.RaiseNewVideoFrameEvent(frameData, focus);
                        }));
                }
            });
        }

        /// <summary>
        /// Builds a smaller single-byte image. Rows are addressed with Width, so the input must be
        /// one byte per pixel with stride equal to width. Low magnification averages 2x2 blocks;
        /// other magnifications drop every fifth row and column. The histogram is recomputed, and a
        /// reduced COM picture is made when the input carries one.
        /// </summary>
        private ComMicroscopeFrameData ReduceImageData(ComMicroscopeFrameData inputData, MagnificationType magnification)
        {
            ComMicroscopeFrameData reducedImageData = new ComMicroscopeFrameData();

            int newWidth = inputData.Width / 2;
            int newHeight = inputData.Height / 2;
            byte[] newCopy;

            // Five Megapixel Algorithm
            // Average a 2x2 block of pixels in the source image and assign the average to 
            // 1 pixel in the target image.
            if (magnification == MagnificationType.Low)
            {
                // Each output pixel is the sum of four source pixels shifted right by 2. For
                // example, 10, 20, 30 and 40 give 100 >> 2 = 25. An odd last column or row is
                // dropped.
                newCopy = new byte[newWidth * newHeight];

                for (int i = 0; i < newHeight; ++i)
                {
                    int diTarget = i * newWidth;
                    int diSource = 2 * i * inputData.Width;
                    int diSource2 = diSource + inputData.Width;

                    for (int j = 0; j < newWidth; ++j)
                    {
                        newCopy[diTarget++] = (byte)((inputData.ImageBytes[diSource] +
                            inputData.ImageBytes[diSource + 1] +
                            inputData.ImageBytes[diSource2] +
                            inputData.ImageBytes[diSource2 + 1]) >> 2);

                        diSource += 2;
                        diSource2 += 2;
                    }
                }
                // Doubles the live value because each output pixel spans two source pixels on each
                // axis.
                reducedImageData.Metadata.MicronsPerPixel = this.GetMicronsPerPixel(magnification, true) * 2;
            }
            else
            {
                // Rows and columns whose index is a multiple of 5 are dropped, keeping 4 of every
                // 5. For example, 640x480 becomes 512x384, and microns-per-pixel grows by 1 / 0.8.
                newWidth = Convert.ToInt32(inputData.Width * 0.8);
                newHeight = Convert.ToInt32(inputData.Height * 0.8);
                newCopy = new byte[newWidth * newHeight];
                int iLoop = 0;
                for (int row = 0; row < inputData.Height; row++)
                {
                    if (row % 5 != 0)
                    {
                        int iCol = row * inputData.Width;

                        for (int col = 0; col < inputData.Width; col++)
                        {
                            if (col % 5 == 0)
                            {
                                iCol++;
                            }
                            else
                            {
                                newCopy[iLoop++] = inputData.ImageBytes[iCol];
                                iCol++;
                            }
                        }
                    }
                }
                reducedImageData.Metadata.MicronsPerPixel = this.GetMicronsPerPixel(magnification, true) / 0.8;
            }
            reducedImageData.ImageBytes = newCopy;
            reducedImageData.Width = newWidth;
            reducedImageData.Height = newHeight;
            reducedImageData.Stride = newWidth;
            reducedImageData.PixelFormat = inputData.PixelFormat;
            reducedImageData.PanX = inputData.PanX;
            reducedImageData.PanY = inputData.PanY;
            this.SetHistogram(reducedImageData);

            if (inputData.ComImage != null)
            {
                // The COM reducer produces a matching reduced picture so later consumers of
                // ComImage see the smaller image.
                IReduceImage reduceImage = new ReduceImage() as  IReduceImage ;

                FiberLib.IImageVPA inputImage = inputData.ComImage as FiberLib.IImageVPA;
                FiberLib.IImageVPA resultImage = null;

                reduceImage.ReduceImage(inputImage, ref resultImage);

                reducedImageData.ComImage = resultImage as FiberLib.IPictureEx ;
            }
            return reducedImageData;
        }

        #region Calibration

        /// <summary>
        /// Calibrates the focus motor offset from repeated focus sweeps.
        /// </summary>
        public override void CalibrateFocusMotor()
        {
            // Runs nine autofocus-and-sweep rounds and stores the median best offset in the
            // camera. Messages, auto-center and buttons are suspended for the duration and
            // restored in finally. The view is forced to low magnification first. Cameras without
            // IAutoFocus or autofocus support are left unchanged.
            int numIterations = 9;

            if (this.SupportsAutoFocus)
            {
                this.SuspendCameraMessages(true);
                this.SuspendAutoCenter(true);
                this.SuspendCameraButtons(true);

                Magnification = MagnificationType.Low;

                List<int> curSteps = new List<int>();

                IAutoFocus afc = this.DF2LibCamera as IAutoFocus;

                if (afc != null)
                {
                    try
                    {
                        // The stored offset is zeroed first, so the sweeps measure from the
                        // uncorrected focus position.
                        afc.SetFocusMotorOffest(0);
                        int maxFocusStep = -20;
                        int minFocusStep = 20;
                        int increment = 1;

                        // The sweep spans -20 to +20 in steps of 1. FV200X scales this to
                        // -100..+100 in steps of 5, and FV80X to -200..+200 in steps of 10.
                        switch (this.MicroscopeType)
                        {
                            case MicroscopeType.FV200X:
                                maxFocusStep *= 5;
                                minFocusStep *= 5;
                                increment *= 5;
                                break;

                            case MicroscopeType.FV80X:
                                maxFocusStep *= 10;
                                minFocusStep *= 10;
                                increment *= 10;
                                break;
                        }

                        // Step 1 is announced before the loop, and each of the nine rounds
                        // announces steps 2 to 10.
                        RaiseStatusAlert(String.Format(@"Autofocus Calibration: Step {0} of 10", 1));

                        for (int i = 0; i < numIterations; i++)
                        {
                            RunAutoFocus();

                            IgnoreFrames = 5;
                            Thread.Sleep(250);

                            // The focus score right after autofocus is the baseline. If no frame
                            // arrives within a second it is 0.
                            double max = WaitForFrame() ? m_CurrentCOMFocusValue : 0;
                            afc.StepFocus(maxFocusStep);

                            double M = 0;
                            int limitStep = 0;

                            RaiseStatusAlert(String.Format(@"Autofocus Calibration: Step {0} of 10", (i + 2)));

                            // The motor moves one increment per pass, waiting for one fresh frame.
                            // A score above the best so far, with a frame present, records the
                            // negated loop value as the candidate offset.
                            for (int step = maxFocusStep; step < minFocusStep; step += increment)
                            {
                                M = m_CurrentCOMFocusValue;
                                afc.StepFocus(increment);
                                IgnoreFrames = 1;
                                bool frameAvailable = WaitForFrame();

                                if (m_CurrentCOMFocusValue > max)
                                {
                                    if (frameAvailable)
                                    {
                                        max = m_CurrentCOMFocusValue;
                                        limitStep = step * -1;
                                        MicroscopeBase.Logger.Warn(String.Format("CurStep {0} MaxFocus So Far {1} {2}", limitStep, max, M));
                                    }
                                }
                            }
                            // Steps by the negative span again and then by the chosen offset,
                            // leaving the motor at the best position found in this round.
                            afc.StepFocus(maxFocusStep);
                            IgnoreFrames = 1;
                            WaitForFrame();
                            afc.StepFocus(limitStep);
                            MicroscopeBase.Logger.Info(String.Format("Final CurStep {0}", limitStep));
                            curSteps.Add(limitStep);

                            Application.DoEvents();
                        }

                        curSteps.Sort();
                        // With nine entries the median is index 4 of the sorted list. The cast to
                        // byte stores a negative median in two's complement, so -3 becomes 253.
                        int medianIndex = curSteps[curSteps.Count / 2];
                        MicroscopeBase.Logger.Warn(String.Format("Median Steps {0}", medianIndex));

                        afc.SetFocusMotorOffest((byte)medianIndex);
                        RaiseStatusAlert(String.Format("AutoFocus Calibration Complete: {0}", medianIndex));
                        Thread.Sleep(250);
                        RunAutoFocus();
                    }
                    catch (FCProCoreException fce)
                    {
                        // The four specific autofocus errors are shown by name, and any other code
                        // is reported as no focus.
                        switch (fce.ErrorCode)
                        {
                            case ErrorCode.AutoFocus_NoPower:
                            case ErrorCode.AutoFocus_LowContrast:
                            case ErrorCode.AutoFocus_NoMotorDefined:
                            case ErrorCode.AutoFocus_ConnectionProblems:
                                RaiseStatusAlert(fce.ErrorCode.FullName());
                                break;
                            case ErrorCode.AutoFocus_NoFocus:
                            default:
                                RaiseStatusAlert(ErrorCode.AutoFocus_NoFocus.FullName());
                                break;
                        }
                    }
                    finally
                    {
                        this.SuspendAutoCenter(false);
                        this.SuspendCameraButtons(false);
                        this.SuspendCameraMessages(false);
                    }
                }
            }
        }

        /// <summary>
        /// Manual reset: set by OnReceiveImage on each decoded frame and cleared only by
        /// WaitForFrame.
        /// </summary>
        EventWaitHandle frameReceived = new ManualResetEvent(false);

        /// <summary>
        /// Resets the event first, so only a frame decoded after the call counts. A pool thread
        /// waits up to 1000 ms for it and signals the PseudoWaitHandle the caller blocks on.
        /// Returns true only if a frame arrived within that second.
        /// </summary>
        private bool WaitForFrame()
        {
            frameReceived.Reset();
            bool gotFrame = false;
            PseudoWaitHandle handle = new PseudoWaitHandle();
            System.Threading.ThreadPool.QueueUserWorkItem((o) =>
           {
               gotFrame = frameReceived.WaitOne(1000);
               handle.Set();
           });
            handle.WaitOne();
            return gotFrame;
        }
        #endregion Calibration

        protected override FocusRegion GetFocusRegionImpl(double focusValue)
        {
            return this._focusBar.GetFocusRegion(focusValue);
        }

        /// <summary>
        /// Live video never treats the fiber tip as too distant. A still at low magnification does.
        /// </summary>
        protected override void UpdateFocusSettings(bool isLiveVideo, bool isHighMag)
        {
            bool fiberTipTooDistant = false;
            if (!isLiveVideo)
                fiberTipTooDistant = !isHighMag;
            this.UpdateFocusSettings(this.FiberInfo, this.calibration, isHighMag, fiberTipTooDistant);
        }

        /// <summary>
        /// The base dispose runs first. Camera teardown then unadvises events, stops video,
        /// releases ownership and drops the camera, logging rather than throwing any error. The
        /// hidden window is disposed either way.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing == true)
            {
                if (this.DF2LibCamera != null)
                {

                    try
                    {
                        if (this.m_CameraEventCookie != 0)
                        {
                            this.DF2LibCamera.UnadviseCameraEvents(this.m_CameraEventCookie);
                        }
                        this.m_CameraEventCookie = 0;
                        this.StopVideo();
                        this.DF2LibCamera.Owner = 0;
                        this.DF2LibCamera = null;
                    }
                    catch (Exception e)
                    {
                        MicroscopeBase.Logger.Error("Error disposing camera", e);
                    }
                }
                if (this.nativeWindow != null)
                {
                    this.nativeWindow.Dispose();
                }
            }
        }

    }
}
