using System;
using System.Timers;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Logging;
using InTheHand.Net.Sockets;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The Bluetooth link of a PowerChek meter as a byte message stream (the message-stream form
    /// of <see cref="PowerChekBTStream"/>): each message sent goes out in a 12-byte frame (4-byte
    /// header and up to 8 payload bytes), each 20-byte frame read comes in as its 16 payload bytes.
    /// While open it sends a heartbeat (0xB3 and 6 random bytes) every 1.5 s and closes itself after
    /// two heartbeats without an answer.
    /// </summary>
    public class PowerChekBTStream2 : BluetoothStream, IMessageStream<byte[]>
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(PowerChekBTStream2));

        private const int MaxSkippedHeartbeats = 2;
        private static readonly byte[] DEFAULT_HEADER = { 0x00, 0x91, 0x01, 0x00 };

        private readonly System.Threading.ManualResetEvent _echoWait = new System.Threading.ManualResetEvent(false);
        private readonly Random _random = new Random();
        private readonly Timer _pulseTimer;
        private int _skippedHeartbeatCount;

        public PowerChekBTStream2(BluetoothDeviceInfo deviceInfo)
            : base(deviceInfo, new[] { PowerChekBTStream.POWERCHEK_COD }, 20)
        {
            base.MessageReceived += frame_Received;
            _pulseTimer = new Timer(1500.0);
            _pulseTimer.AutoReset = false;
            _pulseTimer.Elapsed += pulseTimer_Elapsed;
        }

        /// <summary>
        /// Occurs with the payload of each frame read.
        /// </summary>
        public new event EventHandler45<byte[]> MessageReceived;

        /// <summary>
        /// Occurs with the payload of each message sent.
        /// </summary>
        public event EventHandler45<byte[]> MessageSent;

        /// <summary>
        /// Occurs when the meter stopped answering the heartbeat, just before the stream closes.
        /// </summary>
        public event EventHandler LostHeartbeat;

        public override bool Open()
        {
            bool open = base.Open();
            if (open)
                _pulseTimer.Start();
            return open;
        }

        /// <summary>
        /// Sends the payload (at most 8 bytes) in one frame.
        /// </summary>
        public override void Send(byte[] msg)
        {
            byte[] frame = new byte[12];
            DEFAULT_HEADER.CopyTo(frame, 0);
            msg.CopyTo(frame, 4);
            base.Send(frame);
            var eh = MessageSent;
            if (eh != null) { eh(this, msg); }
        }

        private void frame_Received(object sender, byte[] frame)
        {
            if (frame.Length < 4)
                return;
            byte[] payload = new byte[Math.Min(16, frame.Length - 4)];
            Array.Copy(frame, 4, payload, 0, payload.Length);
            // Any payload whose first byte is not zero answers the heartbeat.
            if (payload.Length > 0 && payload[0] != 0)
                _echoWait.Set();
            var eh = MessageReceived;
            if (eh != null) { eh(this, payload); }
        }

        private void pulseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (IsDisposed)
                return;
            byte[] pulse = new byte[7];
            _random.NextBytes(pulse);
            pulse[0] = 0xb3;
            _echoWait.Reset();
            try
            {
                Send(pulse);
            }
            catch (Exception ex)
            {
                Logger.Debug("Heartbeat not sent: {0}", ex.Message);
            }
            if (_echoWait.WaitOne(2000))
            {
                _skippedHeartbeatCount = 0;
            }
            else if (++_skippedHeartbeatCount >= MaxSkippedHeartbeats)
            {
                Logger.Debug("Lost heartbeat");
                var eh = LostHeartbeat;
                if (eh != null) { eh(this, EventArgs.Empty); }
                Dispose();
                return;
            }
            if (!IsDisposed)
                _pulseTimer.Start();
        }

        protected override void Close()
        {
            _pulseTimer.Stop();
            base.Close();
        }
    }
}
