/*
 * Shows video frames and still images from a FITCommTest model's device as an 8-bit grayscale
 * bitmap. Alongside the image it shows the frame's metadata, plus a frame rate and a data rate,
 * each averaged over the last four frames. Setting Model hooks its PropertyChanged event, so a new
 * Device is picked up. The Device setter moves the frame handlers from the old device to the new
 * one. Frame events are marshalled to the UI thread before the bitmap or text is touched.
 */
using System.Windows.Media.Imaging;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;
using System;
using System.Diagnostics;

namespace EVTARA.FIT.Engineering
{
    public partial class MicroscopeView
    {
        internal static readonly ILogger Logger = LoggingService.GetLogger(typeof(FITCommTest));

        private WriteableBitmap _bitmapSource;
        private FITCommTest _model;
        private SCFGenericDevice2 _device;

        /// <summary>
        /// This stopwatch runs from construction and is restarted on every frame, so each reading
        /// is the gap since the previous frame. The first gap also includes the time the window was
        /// open before that frame.
        /// </summary>
        Stopwatch myStopwatch = new Stopwatch();
        long MillisecondsPerFrame;
        // 4 pt Moving Avg
        float FPS;
        float[] FPSBuffer = new float[4];
        /// <summary>
        /// This one index is shared by both four-slot ring buffers. Until four frames have arrived,
        /// the empty slots are zero and pull the averages down. For example, a single 50 ms frame
        /// shows 20/4 = 5 FPS.
        /// </summary>
        int smoothingBufferIdx = 0;
        // 4 pt Moving Avg
        float dataRate;
        float[] dataRateBuffer = new float[4];

        public MicroscopeView(MainWindow parent)
        {
            MainWindow = parent;
            InitializeComponent();
            _image.Stretch = System.Windows.Media.Stretch.None;

            myStopwatch.Start();
        }

        public FITCommTest Model
        {
            get { return _model; }
            set
            {
                if (_model != value)
                {
                    if (_model != null)
                        _model.PropertyChanged -= model_PropertyChanged;
                    _model = value;
                    if (_model != null)
                    {
                        // Clearing Model does not clear Device, so OnClosed sets Device to null
                        // separately.
                        Device = _model.Device;
                        _model.PropertyChanged += model_PropertyChanged;
                    }
                }
            }
        }

        public MainWindow MainWindow { get; set; }

        public SCFGenericDevice2 Device
        {
            get { return _device; }
            private set
            {
                if (_device != value)
                {
                    if (_device != null)
                    {
                        _device.NewVideoFrame -= device_NewVideoFrame;
                        // Still images and video frames go to the same handler.
                        _device.NewStillImage -= device_NewVideoFrame;
                    }
                    _device = value;
                    if (_device != null)
                    {
                        _device.NewVideoFrame += device_NewVideoFrame;
                        _device.NewStillImage += device_NewVideoFrame;
                    }
                }
            }
        }

        private void model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Device":
                    Device = _model.Device;
                    break;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            Device = null;
            Model = null;
        }

        private void device_NewVideoFrame(object sender, VideoImageEventArgs e)
        {
            if (!CheckAccess())
            {
                // Invoke is synchronous, so the raising thread waits until the frame has been
                // drawn.
                Dispatcher.Invoke(new Action<VideoImage>(OnNewVideoImage), e.Image);
                return;
            }
            OnNewVideoImage((VideoImage)e.Image);
        }

        private void OnNewVideoImage(VideoImage image)
        {
            // The bitmap is only recreated when the frame size changes. Gray8 stores one byte per
            // pixel.
            if (_bitmapSource == null ||
                image.Width != _bitmapSource.PixelWidth ||
                image.Height != _bitmapSource.PixelHeight)
            {
                _bitmapSource = new WriteableBitmap(
                    image.Width, image.Height,
                    96d, 96d,
                    System.Windows.Media.PixelFormats.Gray8, null);
                _image.Source = _bitmapSource;
            }
            // For example, 1 byte per pixel at a width of 640 gives a stride of 640 bytes.
            var stride = image.BytesPerPixel * image.Width;

            myStopwatch.Stop();
            MillisecondsPerFrame = myStopwatch.ElapsedMilliseconds;
            // For example, a 40 ms gap gives 1000/40 = 25 FPS.
            FPSBuffer[smoothingBufferIdx] = 1000f / MillisecondsPerFrame;
            // Ethercat is 14 bytes per message
            dataRateBuffer[smoothingBufferIdx] = (float)(image.OriginalMessageLength + 14) / MillisecondsPerFrame;
            myStopwatch.Restart();

            // Wraps the index back to 0 after slot 3.
            smoothingBufferIdx++;
            if (smoothingBufferIdx % 4 == 0)
                smoothingBufferIdx = 0;

            dataRate = 0;
            FPS = 0;

            for (uint i = 0; i < 4; i++)
            {
                
                dataRate += dataRateBuffer[i];
                FPS += FPSBuffer[i];
            }
            // 8 bits / byte
            // Milliseconds / sec
            // /4000 -> divide by 1000 milliseconds / sec, and then divide by 4 because of 4 pass moving average
            dataRate = (float)Math.Round((dataRate * 8) / 4000, 2);
            FPS = (float)Math.Round((FPS / 4), 2);
            _LastSizeTxtBlk.Text = image.OriginalMessageLength.ToString();
            // Copies the whole frame at the computed stride into the top-left of the bitmap.
            _bitmapSource.WritePixels(
                new System.Windows.Int32Rect(0, 0, image.Width, image.Height),
                image.Image,
                stride,
                0, 0);

            _frameIDTxtBlk.Text = image.SequenceID.ToString();
            _widthTxtBlk.Text = image.Width.ToString();
            _heightTxtBlk.Text = image.Height.ToString();

            _focusValTxtBlk.Text = image.FocusQuality.ToString();
            _focusHWMTxtBlk.Text = image.FocusHighWaterMark.ToString();
            _nmppTxtBlk.Text = image.NMPerPixel.ToString();
            _centerXTxtBlk.Text = image.FiberCenterX.ToString();
            _centerYTxtBlk.Text = image.FiberCenterY.ToString();
            _FPSTxtBlk.Text = FPS.ToString();
            _DataRateTxtBlk.Text = dataRate.ToString();

        }
    }
}
