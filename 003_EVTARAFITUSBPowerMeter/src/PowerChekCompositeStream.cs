/*
 * Joins the USB and Bluetooth links of one PowerChek meter behind a single message stream, and
 * discovers such meters by asking each PowerChek link for its serial number. The discovery opens
 * each new PowerChek stream, queries it with command 0x78, and files it under that serial number,
 * so links with the same serial share one composite object. Setting either link on the composite
 * reroutes traffic: USB wins whenever present, and incoming messages are forwarded only from the
 * link in use. A composite is dropped and disposed once both of its links are gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// One PowerChek meter reached over its USB tether, its Bluetooth link or both (the
    /// message-stream form of <see cref="PowerChekIOStream"/>). Traffic goes over USB whenever the
    /// tether is attached, else over Bluetooth. The connection string is the serial number as 8
    /// hex digits.
    /// </summary>
    public class PowerChekCompositeStream : IMessageStream<byte[]>, INotifyPropertyChanged, IDiscoverable
    {
        private readonly object _lock = new object();
        private readonly IDictionary<string, object> _properties = new Dictionary<string, object>();
        private PowerChekBTStream2 _btStream;
        private HIDByteStream _usbStream;
        /// <summary>
        /// The link now in use. It is swapped under _lock by UpdateRoute; readers copy it to a
        /// local first so one call uses one link throughout.
        /// </summary>
        private IMessageStream<byte[]> _active;

        public PowerChekCompositeStream(uint serialNumber)
        {
            SerialNumber = serialNumber;
            _properties["DeviceFamily"] = DeviceFamily.PowerChek;
            _properties["StreamFormat"] = "PowerChek";
        }

        public uint SerialNumber { get; private set; }

        public string ConnectionString
        {
            // Example: serial 0x1234 gives "00001234"; the discovery's lookups depend on this
            // exact form.
            get { return SerialNumber.ToString("X8"); }
        }

        public PowerChekBTStream2 BTStream
        {
            get { return _btStream; }
            internal set
            {
                // An unchanged value returns early, so no change notice is raised and no reroute
                // happens.
                if (_btStream == value)
                    return;
                _btStream = value;
                NotifyPropertyChanged("BTStream");
                UpdateRoute();
            }
        }

        public HIDByteStream USBStream
        {
            get { return _usbStream; }
            internal set
            {
                if (_usbStream == value)
                    return;
                _usbStream = value;
                NotifyPropertyChanged("USBStream");
                UpdateRoute();
            }
        }

        /// <summary>
        /// USB while the tether is attached, else Bluetooth; None with neither.
        /// </summary>
        public ConnectionType ConnectionType
        {
            get
            {
                var active = _active;
                return active == null ? ConnectionType.None : active.ConnectionType;
            }
        }

        private void UpdateRoute()
        {
            // USB takes precedence: with both links set traffic goes over USB, and removing USB
            // falls back to Bluetooth.
            IMessageStream<byte[]> next = (IMessageStream<byte[]>)_usbStream ?? _btStream;
            IMessageStream<byte[]> previous;
            lock (_lock)
            {
                previous = _active;
                if (previous == next)
                    return;
                // The old link is unsubscribed so its messages stop reaching this object's
                // listeners once it is no longer active.
                if (previous != null)
                    previous.MessageReceived -= active_MessageReceived;
                _active = next;
                if (next != null)
                    next.MessageReceived += active_MessageReceived;
            }
            // Raised outside the lock so handlers that read this object cannot deadlock on _lock.
            NotifyPropertyChanged("ConnectionType");
        }

        private void active_MessageReceived(object sender, byte[] msg)
        {
            // Forwards with this composite as sender, so listeners never see which link delivered
            // the message.
            var eh = MessageReceived;
            if (eh != null) { eh(this, msg); }
        }

        #region IMessageStream<byte[]> Members

        public event EventHandler45<byte[]> MessageReceived;

        public void Send(byte[] msg)
        {
            var active = _active;
            // With no link at all Send throws InvalidOperationException rather than dropping the
            // message.
            if (active == null)
                throw new InvalidOperationException("No link to PowerChek " + ConnectionString);
            active.Send(msg);
        }

        public bool IsOpen
        {
            get { var active = _active; return active != null && active.IsOpen; }
        }

        public bool Open()
        {
            var active = _active;
            // Only the active link is opened; with no link the result is false.
            return active != null && (active.IsOpen || active.Open());
        }

        public bool IsDisposed { get; private set; }

        public event EventHandler Disposed;

        public IDictionary<string, object> Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// Lets go of both links; they stay with the discovery that found them.
        /// </summary>
        public void Dispose()
        {
            // A second call does nothing. The links are only unhooked, not disposed, since the
            // discovery still owns them.
            if (IsDisposed)
                return;
            IsDisposed = true;
            lock (_lock)
            {
                if (_active != null)
                    _active.MessageReceived -= active_MessageReceived;
                _active = null;
            }
            var eh = Disposed;
            if (eh != null) { eh(this, EventArgs.Empty); }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            var eh = PropertyChanged;
            if (eh != null) { eh(this, new PropertyChangedEventArgs(propertyName)); }
        }

        public override string ToString()
        {
            return "PowerChek " + ConnectionString;
        }
    }

    /// <summary>
    /// Joins the PowerChek byte streams (HID streams of format "PowerChek" and
    /// <see cref="PowerChekBTStream2"/>s) of one meter into one <see cref="PowerChekCompositeStream"/>,
    /// matched by the serial number each link reports (command 0x78).
    /// </summary>
    public class PowerChekCompositeStreamDiscovery : DiscoveryBase<PowerChekCompositeStream, uint>
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(PowerChekCompositeStreamDiscovery));

        /// <summary>
        /// Remembers each accepted stream's serial so its removal can find the composite without
        /// querying a link that is gone.
        /// </summary>
        private readonly Dictionary<IMessageStream<byte[]>, uint> _streamToSerialNo = new Dictionary<IMessageStream<byte[]>, uint>();

        public PowerChekCompositeStreamDiscovery(IDiscovery<IMessageStream<byte[]>> byteStreamDisco)
            : base(pck => pck.SerialNumber)
        {
            byteStreamDisco.ItemArrived += (s, e) => OnStreamArrived(e);
            byteStreamDisco.ItemRemoved += (s, e) => OnStreamRemoved(e);
            foreach (var stream in byteStreamDisco.GetAvailableItems())
                OnStreamArrived(stream);
        }

        private static bool IsPowerChekStream(IMessageStream<byte[]> stream)
        {
            var hid = stream as HIDByteStream;
            // Only Bluetooth PowerChek streams and HID streams whose format is "PowerChek" are
            // taken; all others are ignored.
            return stream is PowerChekBTStream2 || (hid != null && hid.StreamFormat == "PowerChek");
        }

        private void OnStreamArrived(IMessageStream<byte[]> stream)
        {
            if (!IsPowerChekStream(stream))
                return;
            uint? serialNo = null;
            try
            {
                if (!stream.IsOpen)
                    stream.Open();
                // Asked twice: the first request after opening can go unanswered.
                serialNo = GetSerialNumber(stream) ?? GetSerialNumber(stream);
            }
            catch (Exception ex)
            {
                Logger.Warn("PowerChek stream {0} could not be opened: {1}", stream.ConnectionString, ex.Message);
            }
            // A link that failed to open or did not answer within two tries never joins a
            // composite.
            if (!serialNo.HasValue)
            {
                Logger.Warn("No serial number from PowerChek stream {0}; ignoring it.", stream.ConnectionString);
                return;
            }
            PowerChekCompositeStream composite;
            bool isNew = false;
            lock (_lock)
            {
                _streamToSerialNo[stream] = serialNo.Value;
                // A second link reporting the same serial reuses the existing composite, which is
                // how USB and Bluetooth of one meter meet.
                if (!Items.TryGetValue(serialNo.Value, out composite))
                {
                    composite = new PowerChekCompositeStream(serialNo.Value);
                    isNew = true;
                }
            }
            // The link is attached before AddItem, so a new composite already has a route when
            // listeners get it.
            Attach(composite, stream);
            if (isNew)
                AddItem(composite);
        }

        private static void Attach(PowerChekCompositeStream composite, IMessageStream<byte[]> stream)
        {
            var bt = stream as PowerChekBTStream2;
            if (bt != null)
                composite.BTStream = bt;
            else
                composite.USBStream = (HIDByteStream)stream;
        }

        private void OnStreamRemoved(IMessageStream<byte[]> stream)
        {
            PowerChekCompositeStream composite;
            lock (_lock)
            {
                uint serialNo;
                if (!_streamToSerialNo.TryGetValue(stream, out serialNo))
                    return;
                _streamToSerialNo.Remove(stream);
                if (!Items.TryGetValue(serialNo, out composite))
                    return;
            }
            // Only the slot holding this exact stream is cleared, which also reroutes traffic to
            // the other link if there is one.
            if (composite.BTStream == stream)
                composite.BTStream = null;
            if (composite.USBStream == stream)
                composite.USBStream = null;
            // The composite outlives the loss of one link and is removed and disposed only when
            // neither is left.
            if (composite.BTStream == null && composite.USBStream == null)
            {
                RemoveItem(composite);
                composite.Dispose();
            }
        }

        /// <summary>
        /// Sends 0x78 and waits up to a second for the reply: 0x78, one byte, the serial number
        /// as UInt32 LE.
        /// </summary>
        internal static uint? GetSerialNumber(IMessageStream<byte[]> stream)
        {
            uint? serialNo = null;
            using (var replied = new ManualResetEvent(false))
            {
                EventHandler45<byte[]> handler = (s, reply) =>
                {
                    // Every incoming message goes through the device interface's reply parser;
                    // only a SerialNumber reply sets the result, and other traffic is passed over.
                    var msg = DefaultDeviceInterface.ParseReply(reply, null, null);
                    if (msg != null && Equals(msg.MessageType, OPMMessageTypes.SerialNumber))
                    {
                        serialNo = (uint)msg.Data;
                        replied.Set();
                    }
                };
                stream.MessageReceived += handler;
                try
                {
                    stream.Send(new[] { DefaultDeviceInterface.SerialNumberCommand });
                    // Waits up to 1000 ms; on timeout serialNo stays null, and the caller may try
                    // again.
                    replied.WaitOne(1000);
                }
                finally
                {
                    // The handler is removed even if Send throws, so a failed query leaves no
                    // listener on the stream.
                    stream.MessageReceived -= handler;
                }
            }
            return serialNo;
        }
    }
}
