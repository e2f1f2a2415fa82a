using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Logging;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify;

namespace EVTARA.FIT.USBPowerMeter
{
    /// <summary>
    /// The HID path of a discovered meter and the vendor/product pair it was found by.
    /// </summary>
    public class HIDConnectionInfo
    {
        public HIDConnectionInfo(string hidPath, HardwareID hardwareID)
        {
            HIDPath = hidPath;
            HardwareID = hardwareID;
        }

        public string HIDPath { get; private set; }
        public HardwareID HardwareID { get; private set; }
    }

    /// <summary>
    /// A meter's HID interface as a byte message stream: each message sent is one output report,
    /// each input report is one message received. The HID handle is opened by <see cref="Open"/>.
    /// Properties hold "HardwareID", "DeviceFamily" and "StreamFormat" (e.g. "PowerChek", "Minnow").
    /// </summary>
    public class HIDByteStream : ByteStreamBase, IDiscoverable
    {
        private readonly string _hidPath;
        private HIDIOStream _stream;

        public HIDByteStream(string hidPath, DeviceFamily family, string streamFormat)
        {
            _hidPath = hidPath;
            ConnectionType = ConnectionType.USB;
            HardwareID hardwareID;
            HardwareID.TryParse(hidPath, out hardwareID);
            Properties["HardwareID"] = hardwareID;
            Properties["DeviceFamily"] = family;
            Properties["StreamFormat"] = streamFormat;
        }

        public string HIDPath
        {
            get { return _hidPath; }
        }

        public override string ConnectionString
        {
            get { return _hidPath; }
        }

        public string StreamFormat
        {
            get { return Properties["StreamFormat"] as string; }
        }

        public override bool IsOpen
        {
            get { var s = _stream; return s != null && s.IsOpen; }
        }

        /// <summary>
        /// Occurs with each message written to the meter.
        /// </summary>
        public event EventHandler45<byte[]> MessageSent;

        public override bool Open()
        {
            if (IsDisposed)
                return false;
            if (_stream == null)
            {
                var stream = new HIDIOStream(_hidPath);
                stream.DataRead += stream_DataRead;
                stream.Disposed += stream_Disposed;
                _stream = stream;
            }
            _stream.Open();
            return IsOpen;
        }

        public override void Send(byte[] msg)
        {
            var stream = _stream;
            if (stream == null)
                throw new InvalidOperationException("Not open: " + ConnectionString);
            stream.Write(msg, 0, msg.Length);
            var eh = MessageSent;
            if (eh != null) { eh(this, msg); }
        }

        private void stream_DataRead(object sender, DataEventArgs e)
        {
            RaiseMessageReceived(e.Bytes, e.Bytes.Length);
        }

        private void stream_Disposed(object sender, EventArgs e)
        {
            // The meter went away (the read failed): this stream ends with it.
            Dispose();
        }

        protected override void Close()
        {
            var stream = _stream;
            _stream = null;
            if (stream != null)
            {
                stream.DataRead -= stream_DataRead;
                stream.Disposed -= stream_Disposed;
                stream.Dispose();
            }
        }
    }

    /// <summary>
    /// Discovers the HID interfaces of the listed meters and makes a <see cref="HIDByteStream"/> for
    /// each through the given factory, rescanning when a USB device arrives or leaves.
    /// </summary>
    public class HIDByteStreamDiscovery : DiscoveryBase<HIDByteStream, string>, IDisposable
    {
        private static readonly ILogger Logger = LoggingService.GetLogger(typeof(HIDByteStreamDiscovery));

        private readonly HardwareID[] _hardwareIDs;
        private readonly Func<HIDConnectionInfo, HIDByteStream> _streamFactory;
        private IDeviceNotifier _notifier;
        private bool _disposed;

        public HIDByteStreamDiscovery(IEnumerable<HardwareID> hardwareIDs, Func<HIDConnectionInfo, HIDByteStream> streamFactory)
            : base(s => s.HIDPath)
        {
            _hardwareIDs = hardwareIDs.ToArray();
            _streamFactory = streamFactory;
            _notifier = DeviceNotifier.OpenDeviceNotifier();
            _notifier.OnDeviceNotify += notifier_OnDeviceNotify;
        }

        private void notifier_OnDeviceNotify(object sender, DeviceNotifyEventArgs e)
        {
            if (e.Device != null && IsListed(new HardwareID(e.Device.IdVendor, e.Device.IdProduct)))
                Rescan();
        }

        private bool IsListed(HardwareID id)
        {
            return _hardwareIDs.Any(h => h.VID == id.VID && h.PID == id.PID);
        }

        protected override void PreviewGetAvailableItems()
        {
            Rescan();
        }

        /// <summary>
        /// Adds a stream for each new path of a listed meter and removes the streams of paths that
        /// are gone.
        /// </summary>
        private void Rescan()
        {
            IList<string> paths;
            try
            {
                paths = HIDIOStreamDiscovery.FindOpenDevicePaths();
            }
            catch (DllNotFoundException ex)
            {
                Logger.Warn("No HID device enumeration on this system: {0}", ex.Message);
                return;
            }
            List<HIDConnectionInfo> added = new List<HIDConnectionInfo>();
            List<HIDByteStream> removed;
            lock (_lock)
            {
                foreach (var path in paths)
                {
                    HardwareID id;
                    if (!Items.ContainsKey(path) && HardwareID.TryParse(path, out id) && IsListed(id))
                        added.Add(new HIDConnectionInfo(path, id));
                }
                removed = Items.Values.Where(s => !paths.Contains(s.HIDPath)).ToList();
            }
            // Items are added and removed outside the lock: their handlers may talk to the meter.
            foreach (var stream in removed)
            {
                stream.Disposed -= stream_Disposed;
                RemoveItem(stream);
                stream.Dispose();
            }
            foreach (var info in added)
            {
                var stream = _streamFactory(info);
                if (stream == null)
                    continue;
                stream.Disposed += stream_Disposed;
                AddItem(stream);
            }
        }

        private void stream_Disposed(object sender, EventArgs e)
        {
            var stream = (HIDByteStream)sender;
            stream.Disposed -= stream_Disposed;
            RemoveItem(stream);
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (_notifier != null)
            {
                _notifier.Enabled = false;
                _notifier.OnDeviceNotify -= notifier_OnDeviceNotify;
                _notifier = null;
            }
            List<HIDByteStream> streams;
            lock (_lock)
            {
                streams = Items.Values.ToList();
            }
            foreach (var stream in streams)
                stream.Dispose();
        }
    }
}
