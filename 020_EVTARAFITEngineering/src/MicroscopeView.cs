/*
 * Shows live frames from a device in a window and turns clicks on its buttons and on the image
 * into text commands sent to that device. Setting Model attaches the window to that model's device
 * and keeps following it whenever the model reports a new Device. The Device setter moves the
 * frame handlers from the old device to the new one. Frame events are marshalled onto the UI
 * thread, where OnNewVideoImage filters frames by bytes per pixel, rebuilds the bitmap when
 * needed, updates smoothed rate figures and copies in the pixels.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using EVTARA.FIT.Logging;
using EVTARA.FIT.SmartClassFiber;

namespace EVTARA.FIT.Engineering
{
    public partial class MicroscopeView : Window
    {
        public MicroscopeView()
        {
            InitializeComponent();
            _image.Stretch = Stretch.None;

            // The stopwatch times the gap between frames, so the first gap it measures includes
            // the time since the window was built.
            myStopwatch.Start();
        }

        #region "Properties"

        internal static readonly ILogger Logger = LoggingService.GetLogger(typeof(FITCommTest));

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Setting both to null runs their setters, which detach the handlers so the closed
            // window no longer receives frames or model changes.
            Device = null;
            Model = null;
        }

        private WriteableBitmap _bitmapSource;
        private FITCommTest _model;

        public FITCommTest Model
        {
            get
            {
                return _model;
            }
            set
            {
                // Handlers move from the old model to the new one. Setting null only detaches the
                // model and leaves Device as it was, which is why OnClosed clears Device as well.
                if (_model != value)
                {
                    if (_model != null)
                    {
                        _model.PropertyChanged -= model_PropertyChanged;
                    }
                    _model = value;
                    if (_model != null)
                    {
                        this.Device = _model.Device;
                        _model.PropertyChanged += model_PropertyChanged;
                    }
                }
            }
        }

        private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Keeps the window attached to whatever device the model reports now.
            if (e.PropertyName == "Device")
            {
                this.Device = _model.Device;
            }
        }

        private SCFGenericDevice2 _device;
        public SCFGenericDevice2 Device
        {
            get { return _device; }
            private set
            {
                // Still images share the video-frame handler, and LCD frames also end in
                // OnNewVideoImage.
                if (_device != value)
                {
                    if (_device != null)
                    {
                        _device.NewVideoFrame -= device_NewVideoFrame;
                        _device.NewStillImage -= device_NewVideoFrame;
                        _device.NewLCDFrame -= device_NewLCDFrame;
                    }
                    _device = value;
                    if (_device != null)
                    {
                        _device.NewVideoFrame += device_NewVideoFrame;
                        _device.NewStillImage += device_NewVideoFrame;
                        _device.NewLCDFrame += device_NewLCDFrame;
                    }
                }
            }
        }

        #endregion
        #region "Handlers"

        /// <summary>
        /// Timing state for the FPS and data-rate readouts: each frame fills one of four slots in
        /// each buffer, and the displayed values are averages over all four slots.
        /// </summary>
        Stopwatch myStopwatch = new Stopwatch();
        long MillisecondsPerFrame;
        float FPS;
        float[] FPSBuffer = new float[4];
        int smoothingBufferIdx = 0;
        float[] dataRateBuffer = new float[4];
        float dataRate;
        private bool _isPortraitMode;
        

        void device_NewLCDFrame(object sender, VideoImageEventArgs e)
        {
            // Device events may arrive off the UI thread. Invoke runs the drawing synchronously on
            // the dispatcher, so the raising thread waits until the frame has been drawn.
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<VideoImage>(OnNewVideoImage), e.Image);
            }
            else
            {
                OnNewVideoImage(e.Image);
            }
        }

        void device_NewVideoFrame(object sender, VideoImageEventArgs e)
        {
            if (!this.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action<VideoImage>(OnNewVideoImage), e.Image);
            }
            else
            {
                OnNewVideoImage(e.Image);
            }
        }

        void OnNewVideoImage(VideoImage image)
        {
            // While the screencast box is checked, 1-byte frames are dropped; while it is
            // unchecked, 4-byte frames are dropped.
            if (_screencastChkBx.IsChecked == true && image.BytesPerPixel == 1)
                return;

            if (_screencastChkBx.IsChecked == false && image.BytesPerPixel == 4)
                return;

            bool firstRun = false;
            // The bitmap is rebuilt on the first frame, after the checkbox clears it, or when the
            // frame size changes. Its format follows the checkbox: Bgr32 for screencast and Gray8
            // otherwise.
            if (_bitmapSource == null
                || image.Width != _bitmapSource.PixelWidth
                || image.Height != _bitmapSource.PixelHeight)
            {
                if (_screencastChkBx.IsChecked == true)
                    _bitmapSource = new WriteableBitmap(image.Width, image.Height, 96, 96, PixelFormats.Bgr32, null);
                else
                    _bitmapSource = new WriteableBitmap(image.Width, image.Height, 96, 96, PixelFormats.Gray8, null);
                _image.Source = _bitmapSource;
                firstRun = true;
            }

            // Rows are padded to a multiple of 4 pixels, as SCFMessageProcessor.CreateVideoFrame
            // lays them out. For Gray8 at width 640 it stays 640.
            int rowStride = (image.Width + 3) / 4 * 4 * image.BytesPerPixel;

            // The elapsed time since the previous frame gives the per-frame rates. A 50 ms gap
            // stores 1000 / 50 = 20 frames per second, and the data-rate slot stores bytes per
            // millisecond, with 14 bytes added to each message length.
            myStopwatch.Stop();
            MillisecondsPerFrame = myStopwatch.ElapsedMilliseconds;
            FPSBuffer[smoothingBufferIdx] = 1000.0f / MillisecondsPerFrame;
            dataRateBuffer[smoothingBufferIdx] = (image.OriginalMessageLength + 14) / (float)MillisecondsPerFrame;
            myStopwatch.Restart();

            // The index cycles 0, 1, 2, 3, 0, so each frame overwrites the oldest slot.
            smoothingBufferIdx++;
            if (smoothingBufferIdx % 4 == 0)
                smoothingBufferIdx = 0;
            dataRate = 0;
            FPS = 0;
            for (int x = 0; x < 4;x++)
            {
                 dataRate += dataRateBuffer[x];
                 FPS += FPSBuffer[x];
            }
            // The summed bytes per millisecond times 8 / 4000 gives the four-slot average in
            // megabits per second: four slots of 3072 sum to 12288, and 12288 * 8 / 4000 = 24.576,
            // shown as 24.58.
            dataRate = (float)Math.Round((dataRate * 8 / 4000), 2);
            FPS = (float)Math.Round((FPS / 4.0), 2);

            _LastSizeTxtBlk.Text = image.OriginalMessageLength.ToString();

            _bitmapSource.WritePixels(new Int32Rect(0, 0, image.Width, image.Height), image.Image, rowStride, 0, 0);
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

            // Only when the bitmap is new, the grid is sized to at least 640x480, or to 480x640
            // when the frame is exactly 480 wide and 640 tall. A 320x240 frame gets a 640x480
            // grid, and an 800x600 frame gets an 800x600 grid.
            if (firstRun)
            {
                const int width = 640;
                const int height = 480;
                int x = width;
                int y = height;
                if (image.Width == height && image.Height == width)
                {
                    x = height;
                    y = width;
                }
                _imageGrid.Width = Math.Max(x, image.Width);
                _imageGrid.Height = Math.Max(y, image.Height);
            }
        }

        private void screencastChkBx_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the bitmap makes the next accepted frame rebuild it in the format that
            // matches the new checkbox state.
            _bitmapSource = null;
            if (_screencastChkBx.IsChecked == true)
            {
                _device.Send("LCD SENDFRAMES");
            }
            else
            {
                _device.Send("LCD STOPFRAMES");
            }
        }

        private int mouseDown = -1;

        private void imageGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_screencastChkBx.IsChecked == true && e.ChangedButton == MouseButton.Left)
            {
                // Records that a left press started on the image; -1 means no press is pending.
                mouseDown = e.Timestamp;
            }
        }

        private void imageGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {            
            // A release only counts as a tap after a recorded press. The tap is sent as four
            // commands in order (type, X, Y, execute), with coordinates relative to the image
            // grid.
            if (_screencastChkBx.IsChecked == true && e.ChangedButton == MouseButton.Left && mouseDown != -1)
            {
                mouseDown = -1;
                this._device.Send("TSC SIM TYPE TAP");
                this._device.Send("TSC SIM X " + e.GetPosition(this._imageGrid).X.ToString());
                this._device.Send("TSC SIM Y " + e.GetPosition(this._imageGrid).Y.ToString());
                this._device.Send("TSC SIM EXE");   
            }
        }

        private void saveImageBtn_Click(object sender, RoutedEventArgs e)
        {
            // Nothing can be saved until a frame has created the bitmap.
            if (_bitmapSource == null)
                return;

            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "PNG Files (*.png)|*.png";

            if (dlg.ShowDialog() == true)
            {
                using (var ms = new FileStream(dlg.FileName, FileMode.Create))
                {
                    var enc = new PngBitmapEncoder();
                    enc.Frames.Add(BitmapFrame.Create(_bitmapSource));
                    enc.Save(ms);
                }
            }
        }

        /// <summary>
        /// Each joystick move is four commands in this order: clear, set the value of axis 0, set
        /// the hold time in milliseconds, then start.
        /// </summary>
        private void simulateJoystick(float value, int duration = 200)
        {
            this._device.Send("JOYSTICK CLEAR");
            this._device.Send(string.Format("JOYSTICK 0 VALUE {0}", value));
            this._device.Send(string.Format("JOYSTICK 0 DURATION {0}", duration));
            this._device.Send("JOYSTICK START");
        }
        bool downFlag = false;
        bool upFlag = false;
        private void PcbMagBtn_Click(object sender, RoutedEventArgs e)
        {
            this._device.Send("BUTTON PRESS PCM_MAG");
        }

        private void pcbCircleBtn_Click(object sender, RoutedEventArgs e)
        {
            this._device.Send("BUTTON PRESS PCM_BTN");
        }

        private void jsUpBtn_Click(object sender, RoutedEventArgs e)
        {
            // A hold time that parses as a whole number becomes the duration. Failing that, with
            // the hold box checked the button toggles: the first click holds for 20000 ms, and the
            // next sends JOYSTICK CLEAR and resets both flags. Otherwise a 200 ms move is sent.
            int outVal = 0;
            if (int.TryParse(holdTime.Text, out outVal))
            {
                simulateJoystick(0f, int.Parse(holdTime.Text));
            }
            else if (holdCheck.IsChecked == true)
            {
                if (!upFlag && !downFlag)
                {
                    upFlag = true;
                    simulateJoystick(0f, 20000);
                }
                else
                {
                    this._device.Send("JOYSTICK CLEAR");
                    downFlag = false;
                    upFlag = false;
                }
            }         
            else
            {
                simulateJoystick(0f, 200);
            }
        }

        private void jsDownBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same choice of duration as the up button, but the value sent is 4096 instead of 0.
            int outVal = 0;
            if (int.TryParse(holdTime.Text, out outVal))
            {
                simulateJoystick(4095 + 1, int.Parse(holdTime.Text));
            }
            else if (holdCheck.IsChecked == true)
            {
                if (!upFlag && !downFlag)
                {
                    upFlag = true;
                    simulateJoystick(4095 + 1, 20000);
                }
                else
                {
                    this._device.Send("JOYSTICK CLEAR");
                    downFlag = false;
                    upFlag = false;
                }
            }
            else
            {
                simulateJoystick(4095 + 1, 200);
            }
        }

        private void triggerBtn_Click(object sender, RoutedEventArgs e)
        {
            // Holds the trigger for the typed number of milliseconds, or for 1000 ms when only the
            // hold box is checked; otherwise it releases the trigger.
            int outVal = 0;
            if (int.TryParse(holdTime.Text, out outVal))
            {
                string cmd = "BUTTON HOLD TRIGGER " + holdTime.Text;
                this._device.Send(cmd);
            }
            else if (holdCheck.IsChecked == true)
            {
                this._device.Send("BUTTON HOLD TRIGGER 1000");
            }
            else
            {
                this._device.Send("BUTTON RELEASE TRIGGER");
            }
        }

        private void pcbLeftBtn_Click(object sender, RoutedEventArgs e)
        {
            this._device.Send("BUTTON PRESS CONTEXT_BTN_LEFT");
        }

        private void pcbRightBtn_Click(object sender, RoutedEventArgs e)
        {
            this._device.Send("BUTTON PRESS CONTEXT_BTN_RIGHT");
        }

        private void powerBtn_Click(object sender, RoutedEventArgs e)
        {

            this._device.Send("RST");
        }
        #endregion
    }
}
