/*
 * Window that drives one TCP stream. It shows short incoming messages as text, sends typed text
 * when Enter is pressed, and can flood the stream with random data from a background thread.
 * Received byte counts are added up under a lock on the timer object. Every 500 ms the timer reads
 * the count, resets it to zero and shows the rate. Stream and timer callbacks arrive off the UI
 * thread, so each UI update goes through Dispatcher.BeginInvoke. Closing the window stops the send
 * loop, disposes the stream and stops the timer.
 */
using System;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using EVTARA.FIT.Communication.Streams;

namespace EVTARA.FIT.Engineering.IP
{
    public partial class TcpSendWindow : Window
    {
        private TCPStreamBase _stream;
        private System.Timers.Timer _dataRateTimer;
        /// <summary>
        /// Bytes received since the last timer tick, read and written only under lock on
        /// _dataRateTimer.
        /// </summary>
        private long _rxByteCount;
        private Thread _sendDataThread;

        private int _sendLoopDelay;
        private int _chunkSize;
        private Random _random;
        /// <summary>
        /// SendLoop checks this flag on each pass, and clearing it ends the loop after the current
        /// send and sleep.
        /// </summary>
        private bool _isSendLoopRunning;

        public TcpSendWindow(TCPStreamBase stream)
        {
            InitializeComponent();

            _stream = stream;

            _stream.MessageReceived += stream_MessageReceived;
            _stream.Disposed += stream_Disposed;

            _dataRateTimer = new System.Timers.Timer(500);
            _dataRateTimer.Elapsed += dataRateTimer_Elapsed;
            _dataRateTimer.Start();

            // Value.Value throws if a box starts empty. Later changes arrive through the
            // ValueChanged handlers.
            _chunkSize = _chunkSizeBox.Value.Value;
            _sendLoopDelay = _loopDelayBox.Value.Value;
            _random = new Random();
        }

        void stream_Disposed(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                output.AppendText(">> (stream disposed)\r\n");
            }));
        }

        private void stream_MessageReceived(object sender, byte[] data)
        {
            if (data == null)
            {
                return;
            }
            else if (data.Length != 0 && data.Length <= 100)
            {
                // Only messages of 1 to 100 bytes are echoed as text. Larger payloads, such as the
                // random chunks, are only counted.
                var msg = System.Text.Encoding.UTF8.GetString(data);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    output.AppendText(">> " + msg + "\r\n");
                }));
            }

            lock (_dataRateTimer)
            {
                _rxByteCount += data.Length;
            }
        }

        private void txtBx_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Handling the key keeps Return out of the text box.
                e.Handled = true;
                var msg = txtBx.Text;
                if (!string.IsNullOrWhiteSpace(msg))
                {
                    // Surrounding whitespace is trimmed before sending, and the text box keeps its
                    // contents.
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(msg.Trim());

                    if (_stream != null)
                    {
                        _stream.Send(data);
                    }
                }
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Clearing the flag stops SendLoop at its next check.
            _isSendLoopRunning = false;

            if (_stream != null)
            {
                _stream.Dispose();
            }

            _dataRateTimer.Stop();
        }

        private void expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (expander.IsExpanded)
            {
                Height = 300;
            }
            else
            {
                Height = 215;
            }
        }

        private void dataRateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            long rxByteCount = 0;
            lock (_dataRateTimer)
            {
                rxByteCount = _rxByteCount;
                _rxByteCount = 0;
            }

            // The count covers half a second, so dividing by 512 gives kB/s with 1 kB as 1024
            // bytes. For example, 51200 bytes in one tick shows 100.0.
            double dataRate = rxByteCount / 512.0; //kB/s
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _dataRateLabel.Text = dataRate.ToString("f1");
            }));
        }

        private void startBtn_Click(object sender, RoutedEventArgs e)
        {
            _isSendLoopRunning = true;
            _sendDataThread = new Thread(SendLoop);
            // A background thread does not keep the process alive after the window closes.
            _sendDataThread.IsBackground = true;
            _sendDataThread.Start();

            // Hiding the start button stops a second click from starting another loop while this
            // one runs.
            startBtn.Visibility = Visibility.Hidden;
            stopBtn.Visibility = Visibility.Visible;
        }

        private void stopBtn_Click(object sender, RoutedEventArgs e)
        {
            _isSendLoopRunning = false;
            startBtn.Visibility = Visibility.Visible;
            stopBtn.Visibility = Visibility.Hidden;
        }

        private void SendLoop(object obj)
        {
            while (_isSendLoopRunning)
            {
                // Chunk size and delay are read again on each pass, so edits in the boxes apply to
                // the next chunk.
                var data = new byte[_chunkSize];
                _random.NextBytes(data);
                _stream.Send(data);

                // With a delay of 0, chunks are sent back to back as fast as Send returns.
                if (_sendLoopDelay > 0)
                    Thread.Sleep(_sendLoopDelay);
            }
        }

        private void chunkSizeBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // An empty box leaves the last value in place.
            if (_chunkSizeBox.Value.HasValue)
                _chunkSize = _chunkSizeBox.Value.Value;
        }

        private void loopDelayBox_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (_loopDelayBox.Value.HasValue)
                _sendLoopDelay = _loopDelayBox.Value.Value;
        }
    }
}
