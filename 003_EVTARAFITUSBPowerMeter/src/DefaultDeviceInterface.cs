using System;
using System.Globalization;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The device interface of a meter that speaks the 8-byte command format over an
    /// <see cref="IDeviceIOStream"/> (HID report or Bluetooth frame). It turns interface messages into
    /// command bytes and the meter's replies into interface messages.
    /// </summary>
    /// <remarks>
    /// Replies start with the command byte they answer. Serial number (0x78): sn as UInt32 LE at
    /// offset 2. Reading (0x71): flags at 1 (bit 0 auto wavelength, 1 reference mode, 2 watts mode,
    /// 3 threshold exceeded), wavelength nm UInt16 LE at 2, level Single LE at 4 (dBm, dB or W),
    /// frequency Hz UInt16 LE at 8, temperature in 0.1 °C Int16 LE at 10, reading type at 12.
    /// </remarks>
    public class DefaultDeviceInterface : IOPMDeviceInterface
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(DefaultDeviceInterface));

        public const byte SerialNumberCommand = 0x78;
        public const byte ReadingCommand = 0x71;
        public const int SerialNumberReplyLength = 6;
        public const int ReadingReplyLength = 13;

        private IDeviceIOStream _stream;
        private readonly object _connectionPathID;
        private readonly object _discoverer;

        public DefaultDeviceInterface(IDeviceIOStream stream, object discoverer, string modelInfo)
        {
            _connectionPathID = stream.ConnectionPathID;
            _discoverer = discoverer;
            ModelInfo = modelInfo;
            Attach(stream);
        }

        /// <summary>
        /// A meter reached through a byte message stream; its connection path is the stream's
        /// connection string.
        /// </summary>
        public DefaultDeviceInterface(IMessageStream<byte[]> stream, object discoverer, string modelInfo)
            : this(new MessageStreamIOAdapter(stream), discoverer, modelInfo)
        {
        }

        private void Attach(IDeviceIOStream stream)
        {
            _stream = stream;
            _stream.DataRead += stream_DataRead;
        }

        private void Detach()
        {
            var stream = _stream;
            _stream = null;
            if (stream != null)
                stream.DataRead -= stream_DataRead;
        }

        /// <summary>
        /// Attaches the new stream of a meter that came back on the same path, and opens it.
        /// </summary>
        public void Reconnect(IDeviceIOStream ioStream)
        {
            Detach();
            Attach(ioStream);
            Connect();
            var eh = Reconnected;
            if (eh != null) { eh(this, EventArgs.Empty); }
        }

        public event EventHandler Reconnected;

        public virtual bool PerformUnlock
        {
            get { return false; }
        }

        public bool IsORCA
        {
            get { return false; }
        }

        public bool IsOLP87
        {
            get { return false; }
        }

        #region IDeviceInterface Members

        public void Connect()
        {
            if (_stream != null && !_stream.IsOpen)
                _stream.Open();
        }

        /// <summary>
        /// Lets go of the stream; the interface keeps its path so that it can be reconnected.
        /// </summary>
        public void Disconnect()
        {
            Detach();
            var eh = Disconnected;
            if (eh != null) { eh(this, EventArgs.Empty); }
        }

        public bool IsConnected
        {
            get { var s = _stream; return s != null && s.IsOpen; }
        }

        public bool IsDisposed { get; private set; }

        public object ConnectionPathID
        {
            get { return _connectionPathID; }
        }

        public string ModelInfo { get; private set; }

        public object Discoverer
        {
            get { return _discoverer; }
        }

        public event EventHandler Disconnected;

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            var stream = _stream;
            Detach();
            if (stream != null)
                stream.Dispose();
        }

        #endregion

        #region Messages

        public event EventHandler<InterfaceMessageEventArgs> InterfaceMessageReceived;

        /// <summary>
        /// Writes the command of a request; returns false for a message this meter has no command for
        /// or when no stream is attached.
        /// </summary>
        public bool SendInterfaceMessage(InterfaceMessage msg)
        {
            byte command;
            switch (msg.Header)
            {
                case OPMMessageTypes.SerialNumber:
                    command = SerialNumberCommand;
                    break;
                case OPMMessageTypes.ReadingValues:
                    command = ReadingCommand;
                    break;
                default:
                    Logger.Debug("No command for message {0}", msg.Header);
                    return false;
            }
            var stream = _stream;
            if (stream == null)
                return false;
            stream.Write(new[] { command }, 0, 1);
            return true;
        }

        private void stream_DataRead(object sender, DataEventArgs e)
        {
            var msg = ParseReply(e.Bytes, ModelInfo, (ConnectionPathID ?? string.Empty).ToString());
            if (msg == null)
                return;
            var eh = InterfaceMessageReceived;
            if (eh != null) { eh(this, new InterfaceMessageEventArgs(msg)); }
        }

        /// <summary>
        /// Turns one reply of the meter into an interface message; null for an unknown or short reply.
        /// </summary>
        public static InterfaceMessage ParseReply(byte[] reply, string model, string deviceId)
        {
            if (reply == null || reply.Length == 0)
                return null;
            switch (reply[0])
            {
                case SerialNumberCommand:
                    if (reply.Length < SerialNumberReplyLength)
                        break;
                    return new InterfaceMessage(OPMMessageTypes.SerialNumber, BitConverter.ToUInt32(reply, 2));
                case ReadingCommand:
                    var reading = ParseReading(reply, model, deviceId);
                    if (reading == null)
                        break;
                    return new InterfaceMessage(OPMMessageTypes.ReadingValues, reading);
                default:
                    return null;
            }
            Logger.Warn("Refusing short reply {0:X2} of {1} bytes", reply[0], reply.Length);
            return null;
        }

        /// <summary>
        /// Reads a reading reply (layout in the class remarks); null when it is shorter than
        /// <see cref="ReadingReplyLength"/> or is not a reading.
        /// </summary>
        public static OPMRecord ParseReading(byte[] reply, string model, string deviceId)
        {
            if (reply == null || reply.Length < ReadingReplyLength || reply[0] != ReadingCommand)
                return null;
            byte flags = reply[1];
            bool isAuto = (flags & 0x01) != 0;
            bool isRef = (flags & 0x02) != 0;
            bool isWatts = (flags & 0x04) != 0;
            string units = isWatts ? "W" : isRef ? "dB" : "dBm";
            int wavelength = BitConverter.ToUInt16(reply, 2);
            double level = BitConverter.ToSingle(reply, 4);
            int frequency = BitConverter.ToUInt16(reply, 8);
            var record = new OPMRecord(DateTime.Now, level, units, double.NaN, double.NaN, wavelength, frequency,
                isAuto, model, deviceId, (ReadingValueType)reply[12]);
            record.IsThresholdExceeded = (flags & 0x08) != 0;
            record.Temperature = BitConverter.ToInt16(reply, 10) / 10.0;
            return record;
        }

        #endregion

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", ModelInfo, ConnectionPathID);
        }
    }

    /// <summary>
    /// Presents a byte message stream as the device IO stream a <see cref="DefaultDeviceInterface"/> reads.
    /// </summary>
    internal class MessageStreamIOAdapter : IDeviceIOStream
    {
        private readonly IMessageStream<byte[]> _stream;

        public MessageStreamIOAdapter(IMessageStream<byte[]> stream)
        {
            _stream = stream;
            _stream.MessageReceived += stream_MessageReceived;
            _stream.Disposed += stream_Disposed;
        }

        public IMessageStream<byte[]> Stream
        {
            get { return _stream; }
        }

        private void stream_MessageReceived(object sender, byte[] msg)
        {
            var eh = DataRead;
            if (eh != null) { eh(this, new DataEventArgs(msg)); }
        }

        private void stream_Disposed(object sender, EventArgs e)
        {
            var eh = Closed;
            if (eh != null) { eh(this, EventArgs.Empty); }
        }

        public event EventHandler<DataEventArgs> DataRead;
        public event EventHandler Closed;

        public void Write(byte[] bytes, int startIndex, int length)
        {
            var msg = new byte[length];
            Array.Copy(bytes, startIndex, msg, 0, length);
            _stream.Send(msg);
        }

        public void FlushBuffers()
        {
        }

        public void Open()
        {
            _stream.Open();
        }

        /// <summary>
        /// The stream stays open: it belongs to the discovery that found it.
        /// </summary>
        public void Close()
        {
        }

        public bool IsOpen
        {
            get { return _stream.IsOpen; }
        }

        public bool IsDisposed
        {
            get { return _stream.IsDisposed; }
        }

        public object ConnectionPathID
        {
            get { return _stream.ConnectionString; }
        }

        public void Dispose()
        {
            _stream.MessageReceived -= stream_MessageReceived;
            _stream.Disposed -= stream_Disposed;
            _stream.Dispose();
        }
    }
}
