/*
 * Drives an analog camera, reached through a DirectFiberLib COM camera, as a microscope. A hidden
 * off-screen native window owns the camera and receives its capture-button messages, and the
 * instance subscribes itself for camera events. Each live frame that arrives in OnReceiveImage is
 * copied into managed bytes, and YUY2 frames are reduced to 8-bit gray. Focus is then measured on
 * a border-trimmed copy and a new-frame event is raised. Capture grabs a still the same way and
 * can also track the fiber's position. Autofocus, magnification change and centering are reported
 * as unsupported, and their overrides do nothing. Exposure is the camera's brightness, and its
 * applied value comes from the calibration.
 */
using System;
using System.Windows.Forms;
using DirectFiberLib;
using FiberLib;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Inspection.PInvokeSupport;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.SSTLibrary;

namespace EVTARA.FIT.FiberChek.Microscopes
{
    /// <summary>
    /// Implementing ICameraEvents lets the camera call OnReceiveImage once the instance is advised
    /// in SuspendCameraMessages.
    /// </summary>
    class AnalogMicroscope : MicroscopeBase, DirectFiberLib.ICameraEvents
    {
        private static readonly object m_CameraLock = new object();
        private DirectFiberLib.ICamera DFLibCamera;
        private NativeWindowImpl nativeWindow;
        /// <summary>
        /// Records whether camera messages are currently suspended. SuspendCameraMessages returns
        /// early when asked for the state it already has.
        /// </summary>
        private bool m_suspendCamMsgs = false;
        /// <summary>
        /// A value of 0 means no event subscription is recorded. Otherwise it holds the cookie that
        /// AdviseCameraEvents returned, which is needed to unadvise.
        /// </summary>
        private int m_CameraEventCookie = 0;

        private System.Drawing.Size m_liveFrameSize = new System.Drawing.Size(0,0);
        public override System.Drawing.Size LiveFrameSize
        {
            get
            {
                return m_liveFrameSize;
            }
            protected set
            {
                m_liveFrameSize = value;
            }
        }


        /// <summary>
        /// The chained constructor runs first and sets up the camera. Only the connection path ID
        /// from the device interface is added here.
        /// </summary>
        public AnalogMicroscope(AnalogMicroscopeDevInterface devInterface)
            : this(devInterface.DFLibCamera)
        {
            this.ConnectionPathID = devInterface.ConnectionPathID;
        }

        /// <summary>
        /// Fixes the capabilities for this camera type: fixed high magnification, live video on,
        /// lighting calibration only, and no autofocus, centering, spatial calibration or
        /// inspection.
        /// </summary>
        public AnalogMicroscope(DirectFiberLib.ICamera camera)
        {

            this.DFLibCamera = camera;

            MicroscopeName microscopeName =
                MicroscopeUtils.GetMicNameFromFC2FullName(
                DFLibCamera.Name);

            FullName = microscopeName.FCProFullName;
            ShortName = microscopeName.FCProShortName;
            FC2ShortName = microscopeName.FC2ShortName;
            SerialNumber = DFLibCamera.SerialNumber;
            // An empty or null serial number from the camera is replaced by "Unknown", so later
            // code always has text to display.
            if (String.IsNullOrEmpty(SerialNumber))
            {
                SerialNumber = "Unknown";
            }
            Sensor = "Analog Camera";
            SupportsAutoFocus = false;
            SupportsInspection = false;
            SupportsSpatialCalibration = false;
            SupportsLightingCalibration = true;
            SupportsAutoCenter = false;
            SupportsMagnificationChange = false;
            LightingCalSupport = LightingCalSupport.SingleLightingValue;
            isLiveVideo = true;
            this.magnification = MagnificationType.High;

            // The window must exist first, because resuming messages passes its handle to the
            // camera.
            CreateNativeWindow();
            // m_suspendCamMsgs starts false, so a call with false alone would return at once.
            // Suspending first flips the flag, so the next call really registers the window for
            // button messages and advises camera events.
            SuspendCameraMessages(true);
            SuspendCameraMessages(false);

            _fiberCenter = new FiberCenter(640, 480, 1.0, 640 * 480);

            this.InitFocus(CLibFocusSupportedOptics.Probe_Legacy_AB);
        }

        /// <summary>
        /// The 50 × 50 window at (-100, -100) spans -100 to -50 on each axis, so it is never
        /// visible. The message hook is set before CreateHandle, so the first messages already
        /// reach WndProc.
        /// </summary>
        private void CreateNativeWindow()
        {
            CreateParams cp = new CreateParams();
            cp.X = -100;  // move the window offscreen.
            cp.Y = -100;
            cp.Width = 50;  // do not make this window big enough to see
            cp.Height = 50;

            nativeWindow = new NativeWindowImpl();
            nativeWindow.SetWndProc(WndProc);
            nativeWindow.CreateHandle(cp);
        }

        /// <summary>
        /// The camera's owner is set to the hidden window before anything else. A still is captured
        /// before StartAcquire, so lastCapturedImage holds a frame taken before streaming begins.
        /// Lighting is applied before acquisition starts. Resuming messages does nothing if they
        /// were not suspended.
        /// </summary>
        protected override void OnStartVideoImpl()
        {
            DFLibCamera.Owner = nativeWindow.Handle.ToInt32();

            lastCapturedImage = Capture();

            UpdateResolution();
            UpdateSensitivity();
            UpdateLighting();

            DFLibCamera.StartAcquire();
            DFLibCamera.SetAcquirePosition(-10000, -10000, 20, 20);
            SuspendCameraMessages(false);
        }

        protected override void OnStopVideo()
        {
            DFLibCamera.StopAcquire();
        }

        protected override void OnStandby() { }

        /// <summary>
        /// If Grab does not return an IPictureEx, an empty ComMicroscopeFrameData is returned with
        /// no image bytes or metadata filled in.
        /// </summary>
        public override MicroscopeFrameData Capture(bool findHole)
        {
            ComMicroscopeFrameData imageData = new ComMicroscopeFrameData();

            var pic = DFLibCamera.Grab() as IPictureEx;

            if (pic != null)
            {
                var disp = pic as IDisplayProcess;
                if (disp != null) disp.BandToDisplay = 0;

                // GetImageData always builds a ComMicroscopeFrameData, so this cast holds. The
                // magnification and microns-per-pixel it set are then overwritten with still-image
                // values.
                imageData = (ComMicroscopeFrameData)GetImageData(
                    pic as IImageVPA);
                imageData.ComImage = pic;
                imageData.Metadata.Magnification = magnification;
                imageData.Metadata.MicronsPerPixel = GetMicronsPerPixel(
                    magnification, false);
                imageData.Metadata.MicroscopeType = MicroscopeType;
                imageData.Metadata.MicroscopeFullName = FullName;
                imageData.Metadata.MicroscopeSensor = Sensor;

                var resizedImageData = ShrinkImageForFocusCalc(imageData);

                // Fiber tracking runs on the trimmed copy and only when the caller asks for it.
                // Otherwise the last known position, if any, is used for focus below.
                if (findHole)
                {
                    // If we don't know where fiber is find it now and select
                    // that part of the image
                    imageData.Metadata.FiberCircle = _fiberCenter.Track(
                        resizedImageData, Profile);
                }

                CalculateStillFocus(resizedImageData, _fiberCenter.Known() ?
                    _fiberCenter.Last(resizedImageData) : null);

                // Focus is computed on the trimmed copy, so its results are copied back onto the
                // full frame that is returned.
                imageData.Metadata.FocusQuality = resizedImageData.Metadata.
                    FocusQuality;
                imageData.Metadata.FocusHighWaterMark = resizedImageData.
                    Metadata.FocusHighWaterMark;
                imageData.Metadata.FocusRegion = resizedImageData.Metadata.
                    FocusRegion;
            }

            return imageData;
        }

        protected override void OnIsConnectedChanged() { }
        protected override void OnCalibrationModeChanged() { }

        public override void MoveFocusMotor(int steps) { }
        public override void SetViewCenter(FiberCircle fiberCenter) { }
        protected override void OnIsAutoCenterActiveChanged() { }
        protected override void OnIsAutoCenterOnChanged() { }

        /// <summary>
        /// The fiber-insertion check is turned off while the camera's dialog is shown, and the
        /// previous setting is restored once Show returns.
        /// </summary>
        public override void ShowAdvancedDialog()
        {
            bool isIFCheckEnabled = this.isCheckFiberInsertionEnabled;
            this.isCheckFiberInsertionEnabled = false;
            DFLibCamera.Show(nativeWindow.Handle.ToInt32());
            this.isCheckFiberInsertionEnabled = isIFCheckEnabled;
        }

        /// <summary>
        /// The magnification and live-video arguments do not affect the result. With a calibration
        /// its MicronsPerPixel is returned; without one the result is 0.5.
        /// </summary>
        public override double GetMicronsPerPixel(MagnificationType mag, bool isLiveVideo)
        {
            if (Calibration != null)
            {
                return Calibration.MicronsPerPixel;
            }
            return 0.5;
        }

        /// <summary>
        /// Suspending first sets the capture-button target to 0 and then unadvises any recorded
        /// subscription. Resuming points the button at the hidden window and stores the new cookie
        /// from AdviseCameraEvents.
        /// </summary>
        internal void SuspendCameraMessages(bool suspend)
        {
            if (m_suspendCamMsgs == suspend)
                return;

            m_suspendCamMsgs = suspend;

            if (suspend)
            {
                RegHandleForCamEvents(0);
                if (m_CameraEventCookie != 0)
                {
                    this.DFLibCamera.UnadviseCameraEvents(m_CameraEventCookie);
                }
            }
            else
            {
                RegHandleForCamEvents(nativeWindow.Handle.ToInt32());
                m_CameraEventCookie =
                    this.DFLibCamera.AdviseCameraEvents(this);
            }
        }

        public override bool RunAutoFocus()
        {
            return false;
        }

        /// <summary>
        /// Exposure is the camera's brightness. Read failures are logged and give 0. The change
        /// notification is raised only when the write succeeds.
        /// </summary>
        public override double Exposure
        {
            get
            {
                try
                {
                    return DFLibCamera.Brightness;
                }
                catch (Exception ex)
                {
                    Logger.Error("Error getting brightness from Analog Microscope", ex);
                    return 0;
                }
            }
            set
            {
                try
                {
                    DFLibCamera.Brightness = value;
                    NotifyPropertyChanged("Exposure");
                }
                catch (Exception ex)
                {
                    Logger.Error("Error setting brightness on Analog Microscope", ex);
                }
            }
        }

        /// <summary>
        /// A fixed step of 2 brightness units, whatever the calibration.
        /// </summary>
        public override double ExposureStep
        {
            get
            {
                return 2;
            }
        }

        protected override void OnMagnificationChangedImpl()
        {
        }

        /// <summary>
        /// Switching to live video reapplies the calibrated lighting. Switching away grabs a still
        /// that becomes LastCapturedImage.
        /// </summary>
        protected override void OnIsLiveVideoChanged()
        {
            if (isLiveVideo)
            {
                UpdateLighting();
            }
            else
            {
                LastCapturedImage = Capture();
            }
        }

        protected override void OnProfileChangedImpl() { }

        /// <summary>
        /// Lighting is reapplied only when a calibration is present. Clearing the calibration
        /// leaves the camera's current brightness unchanged.
        /// </summary>
        protected override void OnCalibrationChangedImpl()
        {
            if (calibration != null)
            {
                UpdateSensitivity();
                UpdateLighting();
            }
        }

        protected override void OnLastCapturedImageChanged() { }
        protected override void OnIsCheckFiberInsertiontEnabledChanged() { }
        public override void SetupHighMagInspection() { }
        public override void SetupLowMagInspection() { }

        private void UpdateResolution()
        {
        }

        private void UpdateSensitivity()
        {
        }

        /// <summary>
        /// When called off the owning thread, the method re-invokes itself through
        /// _threadMarshaller and returns, so the camera is only touched on that thread. Without a
        /// calibration nothing changes. Otherwise the brightness is set from the calibration's
        /// LowMagExposureLive value.
        /// </summary>
        private void UpdateLighting()
        {
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.Invoke(new Action(UpdateLighting));
                return;
            }
            if (Calibration != null)
            {
                DFLibCamera.Brightness = Calibration.LowMagExposureLive;
            }
        }

        /// <summary>
        /// Only one message number is handled: it is logged and raised as a button-press event.
        /// Every other message is ignored here and still gets default processing in
        /// NativeWindowImpl.
        /// </summary>
        private void WndProc(ref System.Windows.Forms.Message message)
        {
            int n1 = message.Msg;
            switch (n1)
            {
                case 0x87A8:
                    FCProCore.Logger.Debug("Camera button pressed");
                    RaiseButtonPressedEvent(this, new ButtonEventArgs(false, true));
                    break;
            }
        }

        /// <summary>
        /// Forwards every window message to the registered delegate first and then to default
        /// processing, so the hook never blocks normal handling.
        /// </summary>
        class NativeWindowImpl : NativeWindow
        {
            public delegate void WndProcDel(ref Message m);

            WndProcDel del;

            // Intercepts low-level operating system messages that are sent to the window.
            protected override void WndProc(ref System.Windows.Forms.Message m)
            {
                // Call your predefined method.
                if (del != null)
                {
                    del(ref m);
                }

                base.WndProc(ref m);
            }


            public void SetWndProc(WndProcDel del)
            {
                this.del = del;
            }
        }

        private delegate bool AutoFocusDelegate();

        /// <summary>
        /// Cameras without ICaptureButton are skipped silently. Otherwise the button's messages are
        /// sent to the given window handle, and 0 is the value used when suspending.
        /// </summary>
        private void RegHandleForCamEvents(int handle)
        {
            if (this.DFLibCamera is DirectFiberLib.ICaptureButton)
            {
                ICaptureButton ICB = (ICaptureButton)DFLibCamera;
                ICB.CaptureButtonDrain = handle;
            }

        }

        /// <summary>
        /// Copies the COM image into a managed frame and also updates LiveFrameSize as a side
        /// effect. A pointer-sized unmanaged slot set to zero is handed to VPA and always freed in
        /// the finally block. At depth 2 band 0 is read; otherwise the last band, depth − 1, is
        /// read. The stride is width × depth, so a 640 × 480 depth-2 image copies 614400 bytes. The
        /// YUY2 step then halves this to 307200 bytes with a stride of 640. Depths other than 1 to
        /// 3 leave the pixel format unset.
        /// </summary>
        protected MicroscopeFrameData GetImageData(IImageVPA pic)
        {
            ComMicroscopeFrameData imgData = new ComMicroscopeFrameData();

            FiberLib.IImageVPA PICTURE_EX = pic;
            IntPtr pUnk = IntPtr.Zero;
            IntPtr buffer = IntPtr.Zero;
            IntPtr ppBuffer = IntPtr.Zero;

            try
            {
                int nDepthPixels = 0;
                int nWidthPixels = 0;
                int nHeightPixels = 0;
                int nPixelDataType = 0;
                PICTURE_EX.Dimensions(ref nDepthPixels, ref nWidthPixels, ref nHeightPixels);
                PICTURE_EX.DataType(0, ref nPixelDataType);
                LiveFrameSize = new System.Drawing.Size(nWidthPixels,nHeightPixels);

                ppBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                    System.Runtime.InteropServices.Marshal.SizeOf(pUnk));
                System.Runtime.InteropServices.Marshal.WriteIntPtr(
                    ppBuffer, pUnk);

                if (nDepthPixels == 2)
                    PICTURE_EX.VPA(0, ref buffer, ppBuffer);
                else
                    PICTURE_EX.VPA(nDepthPixels - 1, ref buffer, ppBuffer);

                int CurrentPixelDataType = 0;
                PICTURE_EX.DataType(0, ref CurrentPixelDataType);

                imgData.Width = nWidthPixels;
                imgData.Height = nHeightPixels;
                imgData.Stride = nWidthPixels * nDepthPixels;
                switch (nDepthPixels)
                {
                    case 1:
                    case 2:
                       imgData.PixelFormat = Graphix.PixelFormat.Gray;
                        break;
                    case 3:
                        imgData.PixelFormat = Graphix.PixelFormat.Bgr24;
                        break;
                    default:
                        break;
                }
                imgData.ImageBytes = new byte[imgData.Stride * nHeightPixels];
                System.Runtime.InteropServices.Marshal.Copy(buffer, imgData.ImageBytes, 0, imgData.ImageBytes.Length);

                if (nDepthPixels == 2)
                {
                    ConvertYUY2To8BitIndexed(imgData, nWidthPixels);
                }

                imgData.Metadata.MicronsPerPixel = GetMicronsPerPixel(Magnification, isLiveVideo);
                IsImageHighMag(imgData, isLiveVideo);
                imgData.PanX = PanX;
                imgData.PanY = PanY;
                SetHistogram(imgData);
            }
            finally
            {
                if (ppBuffer != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(ppBuffer);
                }
            }
            return imgData;
        }

        /// <summary>
        /// Each 2-byte pair becomes one output byte: the first byte is y, the second is u, and r =
        /// (298(y−16) + 516(u−128) + 128) &gt;&gt; 8, clamped to 0–255. With u = 128, y = 16 gives
        /// 128 &gt;&gt; 8 = 0, y = 126 gives 32908 &gt;&gt; 8 = 128, and y = 235 gives 65390
        /// &gt;&gt; 8 = 255. The output is half the input length, with a stride equal to the width.
        /// </summary>
        private void ConvertYUY2To8BitIndexed(MicroscopeFrameData imageData, int width)
        {
            byte[] destImageBytes =
                new byte[imageData.ImageBytes.Length / 2];
            // Conversion based on
            // http://www.fourcc.org/source/yuvformats.htm, with the
            // R range clamped to 0-255 and the result kept as 8-bpp.
            int dst = 0;
            for (int src = 0; src < imageData.ImageBytes.Length; src += 2)
            {
                if (src + 1 < imageData.ImageBytes.Length)
                {
                    int y = imageData.ImageBytes[src];
                    int u = imageData.ImageBytes[src + 1];
                    int y2 = y - 16;
                    int u2 = u - 128;
                    if (dst < destImageBytes.Length)
                    {
                        int r = Math.Min(255, (((298 * y2) + (516 * u2) + 128) >> 8));
                        destImageBytes[dst++] = r < 0 ? (byte)0 : Convert.ToByte(r);
                    }
                }
            }
            imageData.ImageBytes = destImageBytes;
            imageData.PixelFormat = Graphix.PixelFormat.Gray;
            imageData.Stride = width;
        }

        /// <summary>
        /// Called by the camera once events are advised, and ignored unless live video is on. It
        /// updates FocusQuality, FocusQualityMax and LastLiveFrame before raising the frame event,
        /// so handlers see current values.
        /// </summary>
        public void OnReceiveImage(Object Image)
        {
            if (isLiveVideo)
            {
                FiberLib.IImageVPA pic =
                    Image as IImageVPA;
                MicroscopeFrameData imgData = GetImageData(pic);

                var resizedImageData = ShrinkImageForFocusCalc(imgData);

                FocusValue f = CalculateFocus(resizedImageData, _fiberCenter.Known() ?
                    _fiberCenter.Last(resizedImageData) :
                    null);
                FocusQuality = f.Focus;
                FocusQualityMax = f.FocusHW;

                imgData.Metadata.FocusQuality = resizedImageData.Metadata.
                    FocusQuality;
                imgData.Metadata.FocusHighWaterMark = resizedImageData.
                    Metadata.FocusHighWaterMark;
                imgData.Metadata.FocusRegion = resizedImageData.Metadata.
                    FocusRegion;

                LastLiveFrame = imgData;
                // Raise eventhandler
                RaiseNewVideoFrameEvent(imgData, f);
            }
        }

        /// <summary>
        /// This camera never reports a focus region, whatever the focus value.
        /// </summary>
        protected override FocusRegion GetFocusRegionImpl(double focusValue)
        {
            return FocusRegion.NONE;
        }

        /// <summary>
        /// Live video is never zoomed. A still is treated as zoomed only when it is not high
        /// magnification.
        /// </summary>
        protected override void UpdateFocusSettings(bool isLiveVideo, bool isHighMag)
        {
            bool zoomed = false;
            if (!isLiveVideo)
            {
                zoomed = !isHighMag;
            }
            UpdateFocusSettings(this.FiberInfo, this.calibration, isHighMag, zoomed);

        }

        /// <summary>
        /// Removes 5 pixels from every edge and keeps one byte per pixel; 640 × 480 becomes 630 ×
        /// 470, and the pan offset becomes 5/640 ≈ 0.0078.
        /// </summary>
        public MicroscopeFrameData ShrinkImageForFocusCalc(MicroscopeFrameData imageData)
        {
            MicroscopeFrameData imageToReturn = new MicroscopeFrameData();
            try
            {
                imageToReturn.Width = imageData.Width - 10;
                imageToReturn.Height = imageData.Height - 10;

                // For Bgr24 only the first byte of each 3-byte pixel (the blue channel) is kept.
                // Any other format is read one byte per pixel.
                int bytesPerPixel = imageData.PixelFormat == Graphix.PixelFormat.Bgr24 ? 3 : 1;
                imageToReturn.ImageBytes = new byte[imageToReturn.Width * imageToReturn.Height];
                for (int row = 0; row < imageToReturn.Height; row++)
                {
                    for (int Col = 0; Col < imageToReturn.Width; Col++)
                    {
                        imageToReturn.ImageBytes[(row * imageToReturn.Width) + Col] =
                            imageData.ImageBytes[(((row + 5) * imageData.Width) + 5 + Col) * bytesPerPixel];
                    }
                }

                // The pan offsets are the trimmed margin as a fraction of the original size: 5/480
                // ≈ 0.0104 vertically for a 480-row frame.
                imageToReturn.PanX = 5.0 / imageData.Width;
                imageToReturn.PanY = 5.0 / imageData.Height;
            }
            catch
            {
                imageToReturn = imageData;
            }
            return imageToReturn;


        }

        /// <summary>
        /// Base disposal runs first. Then the event subscription is removed, video is stopped, the
        /// camera's owner is cleared and the camera reference dropped, and finally the hidden
        /// window's handle is destroyed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (DFLibCamera != null)
                {
                    if (m_CameraEventCookie != 0)
                    {
                        DFLibCamera.UnadviseCameraEvents(m_CameraEventCookie);
                    }
                    m_CameraEventCookie = 0;
                    StopVideo();
                    DFLibCamera.Owner = 0;
                    DFLibCamera = null;
                }
                if (nativeWindow != null)
                {
                    nativeWindow.DestroyHandle();
                }
            }
        }
    }
}
