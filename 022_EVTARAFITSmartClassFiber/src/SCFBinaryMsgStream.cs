/*
 * Turns a raw byte stream from a device into a stream of parsed messages, adding logging, a
 * diagnostics window and a heartbeat, and finds such streams as they appear. Incoming bytes pass
 * through a logging adapter, a queued adapter and a parser; the parser's messages reach
 * OnInnerMessageReceived, which logs them and raises them to subscribers. One instance exists per
 * connection string, held in a static map under a lock: Get creates and registers an instance, and
 * removal happens when the byte stream is disposed or when this stream is disposed or detached.
 * When the heartbeat is enabled, a timer sends echo commands and compares send times with receive
 * times, raising LostHeartbeat and disposing the stream after repeated misses. The discovery class
 * watches a byte-stream discovery, keeps only streams marked with the "SCF" format, and publishes
 * the shared message stream for each one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Timers;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Adapters;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFBinaryMsgStream : StreamAdapter<SCFBinaryMessage, SCFBinaryMessage>, ISCFBinaryMsgStream
    {
        /// <summary>
        /// Number of timer ticks in a row without traffic that ends the heartbeat; with 2, the
        /// first silent tick only logs and the second raises LostHeartbeat.
        /// </summary>
        private const int MaxSkippedHeartbeats = 2;

        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(SCFBinaryMsgStream));
        /// <summary>
        /// Filler command sent after a payload whose length is a multiple of 64 bytes; its own
        /// length is 5, so sending it never triggers another filler.
        /// </summary>
        private static readonly byte[] NOPBytes = Encoding.ASCII.GetBytes("\rNOP\r");

        private IMessageStream<byte[]> _innerByteStream;

        private ByteStreamLoggingAdapter _loggingAdapter;
        private QueuedStreamAdapter<byte[]> _queuedAdapter;
        private SCFByteStreamParser _parser;

        private string _connectionString;
        private ConnectionType _connectionType;

        private SmartFiberDiag _diagWindow;

        /// <summary>
        /// Per-instance trace switch; Logger.Trace runs only when both this and the global switch
        /// are true.
        /// </summary>
        private bool _isTraceLoggingEnabled = true;
        private static bool _IsDiagWindowEnabled = true;
        private static bool _IsTraceLoggingEnabled_Global = true;

        /// <summary>
        /// Keyed by connection string; all reads and writes go through _SLock because Get, the
        /// Disposed handler, OnDispose and Detach may run on different threads.
        /// </summary>
        private static Dictionary<string, SCFBinaryMsgStream> _StreamMap =
            new Dictionary<string, SCFBinaryMsgStream>();
        private static object _SLock = new object();

        private HardwareID _hardwareID;
        private SCFDeviceType _deviceType;

        static SCFBinaryMsgStream()
        {
            _IsDiagWindowEnabled = true;
            _IsTraceLoggingEnabled_Global = true;
        }

        /// <summary>
        /// Returns the existing instance for the byte stream's connection string, or builds one and
        /// hooks the byte stream's Disposed event so that the entry is dropped when the stream goes
        /// away. A null connection string makes the dictionary lookup throw ArgumentNullException.
        /// </summary>
        public static SCFBinaryMsgStream Get(IMessageStream<byte[]> byteStream)
        {
            SCFBinaryMsgStream retval = null;
            lock (_SLock)
            {
                if (_StreamMap.ContainsKey(byteStream.ConnectionString))
                    retval = _StreamMap[byteStream.ConnectionString];
                else
                {
                    retval = new SCFBinaryMsgStream(byteStream);
                    byteStream.Disposed += byteStream_Disposed;
                    _StreamMap.Add(byteStream.ConnectionString, retval);
                }
            }
            return retval;
        }

        /// <summary>
        /// The handler unsubscribes first so that it runs at most once for each byte stream.
        /// </summary>
        private static void byteStream_Disposed(object sender, EventArgs e)
        {
            var byteStream = (IMessageStream<byte[]>)sender;
            byteStream.Disposed -= byteStream_Disposed;

            var connectionString = byteStream.ConnectionString;

            SCFBinaryMsgStream stream;
            lock (_SLock)
            {
                // If Dispose reaches OnDispose, that method removes the same key on the same
                // thread while this lock is still held, which Monitor allows; the Remove below
                // then finds nothing and does no harm.
                if (_StreamMap.ContainsKey(connectionString))
                {
                    stream = _StreamMap[connectionString];
                    stream.Dispose();
                    _StreamMap.Remove(connectionString);
                }
            }
        }

        /// <summary>
        /// Copies the values inside the lock, so callers can enumerate the snapshot while other
        /// threads add or remove streams.
        /// </summary>
        public static SCFBinaryMsgStream[] GetAllStreams()
        {
            SCFBinaryMsgStream[] retval;
            lock (_SLock)
            {
                retval = _StreamMap.Values.ToArray();
            }
            return retval;
        }

        /// <summary>
        /// Builds the receive pipeline over the byte stream: logging adapter, then queued adapter,
        /// then parser, with the parser becoming this adapter's inner stream. Raw bytes are also
        /// watched directly so that any arriving data counts as traffic for the heartbeat.
        /// </summary>
        private SCFBinaryMsgStream(IMessageStream<byte[]> byteStream)
        {
            _innerByteStream = byteStream;
            _innerByteStream.MessageReceived += innerByteStream_MessageReceived;
            
            // The "NULL" text only names the logging adapter; the map key and the ConnectionString
            // property still use the original value.
            _loggingAdapter = new ByteStreamLoggingAdapter(byteStream, byteStream.ConnectionString ?? "NULL");
            _loggingAdapter.TrimChars = new[] { '\r', '\n' };
            _loggingAdapter.FormatAsHex = true;
            _loggingAdapter.FilterNonASCIIArrays = true;
            _loggingAdapter.MaxArrayLength = 256;
            // Byte-level logging is configured but left off; message-level logging happens in
            // LogIncomingMessage and LogOutgoingMessage.
            _loggingAdapter.IsEnabled = false;

            _queuedAdapter = new QueuedStreamAdapter<byte[]>(_loggingAdapter);
            _parser = new SCFByteStreamParser(_queuedAdapter);
            
            _connectionString = byteStream.ConnectionString;
            _connectionType = byteStream.ConnectionType;

            // Progress messages from the parser are turned on only for USB connections.
            _parser.EnableProgressMessages = (_connectionType == ConnectionType.USB);

            AdaptProtected(_parser);

            // The static flag is read once here, so changing IsDiagWindowEnabled later affects
            // only streams created after the change.
            if (IsDiagWindowEnabled)
            {
                _diagWindow = new SmartFiberDiag();
                _diagWindow.MsgStream = this;
            }

            // HardwareID stays at its default when the property is missing or holds another type.
            if (byteStream.Properties != null && byteStream.Properties.ContainsKey("HardwareID"))
            {
                var hwIDObj = byteStream.Properties["HardwareID"];
                if (hwIDObj is HardwareID)
                    _hardwareID = (HardwareID)hwIDObj;
            }
        }

        /// <summary>
        /// Records raw byte arrival before parsing, so a partial or unparsable reply still counts
        /// as a sign of life in pulseTimer_Elapsed.
        /// </summary>
        private void innerByteStream_MessageReceived(object sender, byte[] msg)
        {
            _lastMsgReceivedTime = Environment.TickCount;
        }

        public bool QueueSentMessages
        {
            get { return _queuedAdapter.QueueSentMessages; }
            set { _queuedAdapter.QueueSentMessages = value; }
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
        }

        public override ConnectionType ConnectionType
        {
            get { return _connectionType; }
        }

        /// <summary>
        /// The payload goes back to ByteArrayPool once the handlers return, so subscribers must
        /// copy any bytes they need to keep beyond the call.
        /// </summary>
        protected override void OnInnerMessageReceived(SCFBinaryMessage msg)
        {
            LogIncomingMessage(msg);
            RaiseOuterMessageReceived(msg);

            _lastMsgReceivedTime = Environment.TickCount;

            ByteArrayPool.Release(msg.Payload);
        }

        /// <summary>
        /// Logs first and then forwards the message to the parser stream. A payload of 128 bytes
        /// (128 % 64 == 0) is followed by the 5-byte NOP message; a payload of 100 bytes is not.
        /// </summary>
        public override void Send(SCFBinaryMessage msg)
        {
            LogOutgoingMessage(msg);

            if (msg == null)
                throw new ArgumentNullException("msg");

            if (InnerStream == null)
            {
                Logger.Warn("Cannot send message because InnerStream is null.");
                return;
            }

            InnerStream.Send(msg);

            //Work around a device problem where a command whose length is
            //a multiple of 64 bytes is not echoed. A junk command is sent
            //immediately after the message.
            if ((msg.Payload.Length % 64) == 0)
                Send(new SCFBinaryMessage(0, NOPBytes));
        }

        /// <summary>
        /// These events pass straight through to the queued adapter, so handlers see exceptions
        /// thrown while that adapter processes its receive and send queues.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> InputProcException
        {
            add { _queuedAdapter.ReceiveQueueException += value; }
            remove { _queuedAdapter.ReceiveQueueException -= value; }
        }

        public event EventHandler<ExceptionEventArgs> OutputProcException
        {
            add { _queuedAdapter.SendQueueException += value; }
            remove { _queuedAdapter.SendQueueException -= value; }
        }

        public static bool IsDiagWindowEnabled
        {
            get { return _IsDiagWindowEnabled; }
            set { _IsDiagWindowEnabled = value; }
        }

        /// <summary>
        /// When set, heartbeat messages are logged while the Shift key is held down.
        /// </summary>
        public static bool LogHeartbeatOnShift { get; set; }

        /// <summary>
        /// True only when LogHeartbeatOnShift is set and Shift is held at the moment of the check;
        /// the Windows Forms modifier state is read on each call.
        /// </summary>
        private static bool IsHeartbeatLogged
        {
            get { return LogHeartbeatOnShift && (System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Shift) == System.Windows.Forms.Keys.Shift; }
        }

        public static bool IsTraceLoggingEnabled_Global
        {
            get { return _IsTraceLoggingEnabled_Global; }
            set { _IsTraceLoggingEnabled_Global = value; }
        }

        public bool IsTraceLoggingEnabled
        {
            get { return _isTraceLoggingEnabled; }
            set { _isTraceLoggingEnabled = value; }
        }

        /// <summary>
        /// Works out a text description for each received message and sends it to the diagnostics
        /// window, the trace log and MessageLogger. The header may be a byte or a ushort; any other
        /// type is treated as 0.
        /// </summary>
        private void LogIncomingMessage(SCFBinaryMessage msg)
        {
            if (msg == null || msg.Payload == null)
                return;

            var msgHdr = (ushort)0;
            if (msg.Header is byte)
                msgHdr = (byte)msg.Header;
            else if (msg.Header is ushort)
                msgHdr = (ushort)msg.Header;

            // Messages whose header is 'V' are never logged anywhere.
            if (msgHdr == 'V')
                return;

            string longMsgDescr = null;
            // Only text replies and log lines are decoded as ASCII and shown in the diagnostics
            // window; binary message types are described only inside the trace branch below.
            if (msgHdr == SmartFiberMessageTypes.Response ||
                msgHdr == SmartFiberMessageTypes.Log)
            {
                longMsgDescr = Encoding.ASCII.GetString(msg.Payload).Trim();
                // handled is true unless heartbeat logging is active (flag set and Shift held),
                // and in that case a heartbeat echo is dropped here.
                bool handled = !IsHeartbeatLogged;

                if (longMsgDescr == "ECH = HB")
                {
                    //Don't echo heartbeat replies to the diagnostics window nor output
                    //(their only purpose is to validate that the
                    //connection is still alive).
                    if (handled)
                        return;
                }
                if (_diagWindow != null)
                {
                    _diagWindow.WriteOutput(longMsgDescr);
                }
            }

            if (IsTraceLoggingEnabled && IsTraceLoggingEnabled_Global)
            {
                // For binary message types the text is replaced with a size summary. Because this
                // runs only when tracing is on, with tracing off those types keep a null
                // description and so also skip MessageLogger below.
                switch ((char)msgHdr)
                {
                    case SmartFiberMessageTypes.StillImage:
                        longMsgDescr = string.Format("[StillImage: {0} bytes]", msg.Payload.Length);
                        break;
                    case SmartFiberMessageTypes.FeatureMap:
                        longMsgDescr = string.Format("[FeatureMap: {0} bytes]", msg.Payload.Length);
                        break;
                    case SmartFiberMessageTypes.InspectionReport:
                        longMsgDescr = string.Format("[InspectionReport: {0} bytes]", msg.Payload.Length);
                        break;
                    // Byte 0 is the file type and bytes 1 to 13 hold a name padded with NULs. For
                    // example, a 20-byte payload whose bytes 1 to 13 are "a.txt" followed by eight
                    // zero bytes gives Name = "a.txt". Payloads shorter than 14 bytes keep
                    // "<unknown>".
                    case SmartFiberMessageTypes.Files:
                        {
                            var fileType = (byte)0;

                            if (msg.Payload.Length > 0)
                                fileType = msg.Payload[0];

                            var fileName = "<unknown>";
                            if (msg.Payload.Length >= 14)
                            {
                                fileName = Encoding.UTF8.GetString(msg.Payload, 1, 13);
                                var idx = fileName.IndexOf('\0');
                                if (idx >= 0)
                                    fileName = fileName.Substring(0, fileName.IndexOf('\0'));
                            }

                            longMsgDescr = string.Format("[FileMessage: {0} bytes. Type = 0x{1:X2}, Name = \"{2}\"]",
                                msg.Payload.Length, fileType, fileName);
                        }
                        break;
                    case SmartFiberMessageTypes.PowerMeterData:
                        longMsgDescr = string.Format("[PowerMeterData: {0} bytes]", msg.Payload.Length);
                        break;
                }
                if (longMsgDescr != null)
                    Logger.Trace(ConnectionString + ": Read:  " + longMsgDescr);
            }

            if (MessageLogger != null && longMsgDescr != null)
            {
                MessageLogger.LogReceivedMessage(ConnectionString, longMsgDescr, (byte)msgHdr, msg.Payload);
            }
        }
        /// <summary>
        /// Describes an outgoing message for logging. Heartbeats sent by SendPulse have a null
        /// header, so they take the ASCII path, and "\rECH HB\r" trims to "ECH HB", which is
        /// dropped below unless Shift logging is active.
        /// </summary>
        private void LogOutgoingMessage(SCFBinaryMessage msg)
        {
            if (msg == null || msg.Payload == null)
                return;

            string longMsgDescr = null;

            // Header is compared by value after boxing, so an equal constant or an equal string
            // matches.
            if (object.Equals(msg.Header, SmartFiberMessageTypes.UploadPayload) ||
                object.Equals(msg.Header, "UploadPayload"))
            {
                longMsgDescr = string.Format("[Upload: {0} bytes]", msg.Payload.Length);
            }
            else
            {
                longMsgDescr = Encoding.ASCII.GetString(msg.Payload).Trim();
            }

            bool handled = !IsHeartbeatLogged;
            if (longMsgDescr == "ECH HB")
            {
                //Don't echo heartbeat commands to the diagnostics window nor output
                //(they are sent nearly continuously and are only used to maintain the connection).
                if (handled)
                    return;
            }

            if (_diagWindow != null)
                _diagWindow.WriteOutgoingOutput(longMsgDescr);

            if (IsTraceLoggingEnabled && IsTraceLoggingEnabled_Global)
                Logger.Trace(ConnectionString + ": Write: " + longMsgDescr);

            if (MessageLogger != null)
                MessageLogger.LogSentMessage(ConnectionString, longMsgDescr, msg.Header, msg.Payload);
        }

        /// <summary>
        /// Does nothing when the window was not created, because diagnostics were disabled when
        /// this stream was built.
        /// </summary>
        public void ShowDiagWindow(bool show)
        {
            if (_diagWindow != null)
            {
                if (show) _diagWindow.Show();
                else _diagWindow.Hide();
            }
        }

        internal SmartFiberDiag DiagWindow { get { return _diagWindow; } }
        public ISCFMessageLogger MessageLogger { get; set; }

        #region IDisposable Pattern Methods

        /// <summary>
        /// The diagnostics window is disposed through BeginInvoke when it is loaded, so the
        /// disposal runs on the window's own thread; a window that was never loaded is disposed
        /// directly. The stream then leaves the map, the heartbeat timer stops, and the raw-byte
        /// handler is unhooked.
        /// </summary>
        protected override void OnDispose()
        {
            if (_diagWindow != null)
            {
                if (_diagWindow.IsLoaded)
                    _diagWindow.BeginInvoke(new Action<IDisposable>((d) => { d.Dispose(); }), _diagWindow);
                else
                    _diagWindow.Dispose();
                _diagWindow = null;
            }

            lock (_SLock)
            {
                _StreamMap.Remove(this.ConnectionString);
            }

            if (_pulseTimer != null)
            {
                _pulseTimer.Stop();
                _pulseTimer.Dispose();
                _pulseTimer = null;
            }

            if (_innerByteStream != null)
            {
                _innerByteStream.MessageReceived -= innerByteStream_MessageReceived;
            }
        }

        /// <summary>
        /// Removing the map entry means a later Get for the same connection string builds a new
        /// instance instead of returning this detached one.
        /// </summary>
        public override void Detach(bool recursive = true)
        {
            base.Detach(recursive);

            lock (_SLock)
            {
                _StreamMap.Remove(this.ConnectionString);
            }
        }

        #endregion

        public IMessageStream<byte[]> InnerByteStream { get { return _innerByteStream; } }

        public string Model { get; internal set; }

        public string SerialNumber { get; internal set; }

        public Version FirmwareVersion { get; internal set; }

        /// <summary>
        /// Changing the device type refreshes the diagnostics window title, so the window shows the
        /// current type.
        /// </summary>
        public SCFDeviceType DeviceType
        {
            get { return _deviceType; }
            internal set
            {
                _deviceType = value;
                if (DiagWindow != null)
                    DiagWindow.UpdateTitle();
            }
        }
        /// <summary>
        /// This explicit interface member always throws, so code that works through IDeviceInfo
        /// must not read it.
        /// </summary>
        DateTime? IDeviceInfo.CalibrationDate
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsNotResponding { get; internal set; }

        #region Heartbeat
        public event CancelEventHandler LostHeartbeat;

        public event EventHandler RegainedHeartbeat;

        private Timer _pulseTimer;
        private int _skippedHeartbeatCount;

        private bool _heartbeatEnabled;
        /// <summary>
        /// Turning the heartbeat on creates the timer when needed, using the current interval,
        /// clears the miss count, starts the timer and sends one pulse at once. Turning it off only
        /// stops the timer; the timer is kept for a later restart.
        /// </summary>
        public bool IsHeartbeatEnabled
        {
            get { return _heartbeatEnabled; }
            set
            {
                if (_heartbeatEnabled != value)
                {
                    _heartbeatEnabled = value;
                    if (_heartbeatEnabled)
                    {
                        if (_pulseTimer == null)
                        {
                            _pulseTimer = new Timer(HeartbeatIntervalMS);
                            _pulseTimer.Elapsed += pulseTimer_Elapsed;
                        }
                        _skippedHeartbeatCount = 0;
                        _pulseTimer.Start();
                        SendPulse();
                    }
                    else
                    {
                        _pulseTimer.Stop();
                    }
                }
            }
        }

        private int _heartbeatIntervalMS = 1500;
        /// <summary>
        /// A new interval is applied to an existing timer right away. If it is shorter, for example
        /// 1500 changed to 500, a pulse is sent immediately instead of waiting for the longer
        /// period to end.
        /// </summary>
        public int HeartbeatIntervalMS
        {
            get { return _heartbeatIntervalMS; }
            set
            {
                if (_heartbeatIntervalMS != value)
                {
                    var old = _heartbeatIntervalMS;
                    _heartbeatIntervalMS = value;
                    if (_pulseTimer != null)
                    {
                        _pulseTimer.Interval = _heartbeatIntervalMS;
                        if (_heartbeatIntervalMS < old)
                            SendPulse();
                    }
                }
            }
        }

        /// <summary>
        /// The timer is stopped first and restarted on each path that keeps the heartbeat alive, so
        /// the handler never overlaps itself and each wait starts from a fresh send. The link
        /// counts as up if the last receive is within HeartbeatIntervalMS + 100 of now, or if a
        /// receive came after the last pulse.
        /// </summary>
        private void pulseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _pulseTimer.Stop();
            if (!_heartbeatEnabled) return;

            int lastPulseTime = _lastPulseTime;
            int lastMsgReceivedTime = _lastMsgReceivedTime;
            // int.MaxValue means nothing has arrived since the last pulse, so only the time since
            // the last receive can decide the outcome.
            int timeSinceLastPulse = int.MaxValue;
            if (lastMsgReceivedTime > lastPulseTime)
                timeSinceLastPulse = lastMsgReceivedTime - lastPulseTime;
            int timeSinceLastMsgReceived = Environment.TickCount - lastMsgReceivedTime;
            int timeSinceLastCommunication = Math.Min(timeSinceLastPulse, timeSinceLastMsgReceived);

            // Example with a 1500 ms interval and a 1600 ms threshold: a pulse at tick 10000 and a
            // reply at 10300 give 300, so the link is up. With no reply and the last receive at
            // 9000, a tick at 12000 gives min(MaxValue, 3000) = 3000, so this tick counts as a
            // miss.
            if (timeSinceLastCommunication <= (HeartbeatIntervalMS + 100))
            {
                //We know the link is up. Reset everything.
                if (_skippedHeartbeatCount != 0 && RegainedHeartbeat != null)
                    RegainedHeartbeat(this, EventArgs.Empty);
                _skippedHeartbeatCount = 0;
                _pulseTimer.Start();
                SendPulse();
                return;
            }

            // The first miss increments the count to 1, which is below 2, so the code only logs
            // and retries. The next miss in a row reaches 2 and falls through to LostHeartbeat.
            ++_skippedHeartbeatCount;
            if (_skippedHeartbeatCount < MaxSkippedHeartbeats)
            {
                //We don't know the link is lost, but we haven't yet seen evidence
                //that the link is still active. Timer events are sometimes
                //delivered late and will appear as a skipped heartbeat.
                Logger.Debug(
                    "{0} - Skipped {1} heartbeat{2}", 
                    ConnectionString,
                    _skippedHeartbeatCount,
                    _skippedHeartbeatCount > 1 ? "s" : "");
                _pulseTimer.Start();
                SendPulse();
                return;
            }

            // Handlers can set Cancel to keep the stream; then the count resets and pulsing
            // resumes as if the link had just been confirmed.
            var args = new CancelEventArgs(false);
            if (LostHeartbeat != null)
                LostHeartbeat(this, args);

            if (args.Cancel)
            {// Somebody interrupted the Lost Heartbeat event.  Conditions for losing it may have changed
                Logger.Debug("{0} - Lost heartbeat, but event was canceled. Restarting heartbeat...", ConnectionString);
                _skippedHeartbeatCount = 0;
                _pulseTimer.Start();
                this.SendPulse();
                return;
            }

            Logger.Debug("{0} - Lost heartbeat", ConnectionString);

            // Event not canceled, lost heartbeat and dispose this stream
            Dispose();
        }

        private static readonly byte[] PulseBytes = Encoding.UTF8.GetBytes("\rECH HB\r");
        private int _lastPulseTime;
        private int _lastMsgReceivedTime;

        /// <summary>
        /// The send time is stored before sending, so a reply that arrives very quickly still
        /// produces lastMsgReceivedTime &gt; lastPulseTime in the next check.
        /// </summary>
        private void SendPulse()
        {
            _lastPulseTime = Environment.TickCount;
            Send(new SCFBinaryMessage(null, PulseBytes));
        }
        #endregion

        public event EventHandler ConnectionTypeChanged;

        public HardwareID HardwareID { get { return _hardwareID; } }

        /// <summary>
        /// The family the byte stream was found for (a TCP port per family), else the family of its
        /// USB hardware ID.
        /// </summary>
        public DeviceFamily DeviceFamily
        {
            get
            {
                object family;
                if (_innerByteStream.Properties.TryGetValue("DeviceFamily", out family) && family is DeviceFamily)
                    return (DeviceFamily)family;
                return SCFUtils.GetDeviceFamily(HardwareID);
            }
        }
    }

    /// <summary>
    /// Items are keyed by connection string, the same key that SCFBinaryMsgStream.Get uses, so a
    /// removal from the byte-stream discovery finds the matching item.
    /// </summary>
    public class SCFBinaryMsgStreamDiscovery : DiscoveryBase<SCFBinaryMsgStream, string>, IDetachable, IDiscovery<ISCFBinaryMsgStream>
    {
        private IDiscovery<IMessageStream<byte[]>> _byteStreamDisco;
        public event EventHandler45<SCFBinaryMsgStream> UnresponsiveDeviceConnected;

        /// <summary>
        /// Existing byte streams are processed before the arrival and removal events are hooked, so
        /// streams present at construction are handled by the loop and later ones by the events.
        /// </summary>
        public SCFBinaryMsgStreamDiscovery(
            IDiscovery<IMessageStream<byte[]>> byteStreamDisco,
            EventHandler45<SCFBinaryMsgStream> unresponsiveDeviceHandler = null,
            bool populateDeviceInfo = true)
            : base(s => s.ConnectionString)
        {
            if (unresponsiveDeviceHandler != null)
                UnresponsiveDeviceConnected += unresponsiveDeviceHandler;

            PopulateDeviceInfo = populateDeviceInfo;
            _byteStreamDisco = byteStreamDisco;

            foreach (var byteStream in byteStreamDisco.GetAvailableItems())
                AddByteStream(byteStream);

            byteStreamDisco.ItemArrived += byteStreamDisco_ItemArrived;
            byteStreamDisco.ItemRemoved += byteStreamDisco_ItemRemoved;
        }

        private void byteStreamDisco_ItemArrived(object sender, IMessageStream<byte[]> e)
        {
            AddByteStream(e);
        }

        private void byteStreamDisco_ItemRemoved(object sender, IMessageStream<byte[]> e)
        {
            RemoveByteStream(e);
        }

        /// <summary>
        /// Skips byte streams whose StreamFormat is not "SCF", then gets the shared message stream
        /// and fills in its device info if that is enabled. An unresponsive device is reported and
        /// disposed only when some handler listens; with no handler it is added like any other
        /// stream.
        /// </summary>
        private void AddByteStream(IMessageStream<byte[]> byteStream)
        {
            if (byteStream.Properties.Get("StreamFormat") as string != "SCF")
                return; //Not our kind of byte stream

            var msgStream = SCFBinaryMsgStream.Get(byteStream);

            if (PopulateDeviceInfo)
                SCFUtils.PopulateDeviceInfo(msgStream);

            if (msgStream.IsNotResponding && UnresponsiveDeviceConnected != null)
            {
                UnresponsiveDeviceConnected(this, msgStream);
                msgStream.Dispose();
            }
            else
                AddItem(msgStream);
        }

        /// <summary>
        /// A byte stream that was never added, because of another format or an unresponsive device,
        /// finds no item and is ignored.
        /// </summary>
        private void RemoveByteStream(IMessageStream<byte[]> byteStream)
        {
            var scfByteStream = Items.Get(byteStream.ConnectionString);
            if (scfByteStream != null)
                RemoveItem(scfByteStream);
        }

        /// <summary>
        /// Returns the default HardwareID when the property is missing or holds another type.
        /// </summary>
        private static HardwareID GetHardwareID(IMessageStream<byte[]> byteStream)
        {
            var hwID = default(HardwareID);
            if (byteStream.Properties.ContainsKey("HardwareID"))
            {
                var hwIDObj = byteStream.Properties["HardwareID"];
                if (hwIDObj is HardwareID)
                    hwID = (HardwareID)hwIDObj;
            }
            return hwID;
        }

        /// <summary>
        /// The discovery is cast before the field is cleared, so a recursive detach still reaches
        /// the inner discovery after this object has unhooked its handlers.
        /// </summary>
        public void Detach(bool recursive = true)
        {
            var detachable = _byteStreamDisco as IDetachable;

            if (_byteStreamDisco != null)
            {
                _byteStreamDisco.ItemArrived -= byteStreamDisco_ItemArrived;
                _byteStreamDisco.ItemRemoved -= byteStreamDisco_ItemRemoved;
                _byteStreamDisco = null;
            }

            if (recursive && detachable != null)
                detachable.Detach(true);
        }

        public bool PopulateDeviceInfo { get; set; }

        /// <summary>
        /// Besides the base handling, this raises the ItemArrived event declared for the
        /// ISCFBinaryMsgStream interface, whose subscribers are kept in a separate delegate field.
        /// </summary>
        protected override void OnItemArrived(SCFBinaryMsgStream item)
        {
            base.OnItemArrived(item);

            if (_itemArrivedEvent != null)
                _itemArrivedEvent(this, item);
        }

        protected override void OnItemRemoved(SCFBinaryMsgStream item)
        {
            base.OnItemRemoved(item);

            if (_itemRemovedEvent != null)
                _itemRemovedEvent(this, item);
        }

        #region IDiscovery<ISCFBinaryMsgStream> Overrides

        /// <summary>
        /// Returns the base class items under the interface type, so callers that use the interface
        /// see the same set.
        /// </summary>
        IEnumerable<ISCFBinaryMsgStream> IDiscovery<ISCFBinaryMsgStream>.GetAvailableItems()
        {
            return GetAvailableItems();
        }

        private EventHandler45<ISCFBinaryMsgStream> _itemArrivedEvent;
        event EventHandler45<ISCFBinaryMsgStream> IDiscovery<ISCFBinaryMsgStream>.ItemArrived
        {
            add { _itemArrivedEvent += value; }
            remove { _itemArrivedEvent -= value; }
        }

        private EventHandler45<ISCFBinaryMsgStream> _itemRemovedEvent;
        event EventHandler45<ISCFBinaryMsgStream> IDiscovery<ISCFBinaryMsgStream>.ItemRemoved
        {
            add { _itemRemovedEvent += value; }
            remove { _itemRemovedEvent -= value; }
        }

        #endregion
    }
}
