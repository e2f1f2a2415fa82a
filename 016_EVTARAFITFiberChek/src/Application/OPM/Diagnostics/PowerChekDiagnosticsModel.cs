/*
 * Drives a diagnostics view for PowerChek meters. It lists the device hosts that discovery
 * reports, follows the selected host to its composite stream, and records every byte message sent
 * or received on that stream's Bluetooth and USB channels as a TraceMessageInfo. Selection
 * cascades through property setters: SelectedDevice picks SelectedStream, which assigns BTStream
 * and USBStream. Each setter unhooks the old object before hooking the new one, so at most one set
 * of channels feeds the trace. Discovery and stream callbacks are marshalled to the owning thread
 * before the collections are changed. The message filter and auto-scroll flag are loaded from
 * shared storage in the constructor and written back in Dispose.
 */
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.Communication;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;

namespace EVTARA.FIT.FiberChek.Application.OPM.Diagnostics
{
    public class PowerChekDiagnosticsModel : INotifyPropertyChanged, IDisposable
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        PowerChekCompositeStreamDiscovery _streamDisco;
        IOPMDevHostDiscovery _devHostDisco;

        /// <summary>
        /// Existing hosts are added before the discovery events are hooked, and the first PowerChek
        /// host added becomes the selected device at once. A stored filter may be missing or of
        /// another type; the as-cast then yields null and a default filter is created. A stored
        /// AutoScroll value is cast straight to bool; without one, auto-scroll starts on.
        /// </summary>
        public PowerChekDiagnosticsModel(PowerChekCompositeStreamDiscovery streamDisco, IOPMDevHostDiscovery devHostDisco)
        {
            _streamDisco = streamDisco;
            _devHostDisco = devHostDisco;

            _availableDevices = new ObservableCollection<PowerChekDeviceHost>();
            AvailableDevices = new ReadOnlyObservableCollection<PowerChekDeviceHost>(_availableDevices);

            _messages = new ObservableCollection<TraceMessageInfo>();
            Messages = new ReadOnlyObservableCollection<TraceMessageInfo>(_messages);

            foreach (var d in _devHostDisco.GetAvailableItems())
            {
                OnDeviceArrived(d);
            }

            _devHostDisco.ItemArrived += devHostDisco_ItemArrived;
            _devHostDisco.ItemRemoved += devHostDisco_ItemRemoved;

            // load persisted settings
            if (null == _SimpleStorage)
            {
                // Created lazily and kept in a static field, so every instance of this model reads
                // and writes the same settings store.
                _SimpleStorage = new DotNetCommons.SimpleStorage("PowerChekDiagnosticsModel");
            }

            if (_SimpleStorage.ContainsKey("MessageFilter"))
            {
                this.MessageFilter = _SimpleStorage["MessageFilter"] as MessageFilter;
            }

            if (null == this.MessageFilter)
            {
                this.MessageFilter = new MessageFilter();
            }

            if (_SimpleStorage.ContainsKey("AutoScroll"))
            {
                this.AutoScroll = (bool)_SimpleStorage["AutoScroll"];
            }
            else
            {
                this.AutoScroll = true;
            }
        }

        #region Available PowerChek Osmosis Devices
        private ObservableCollection<PowerChekDeviceHost> _availableDevices;
        public ReadOnlyObservableCollection<PowerChekDeviceHost> AvailableDevices { get; private set; }

        private PowerChekDeviceHost _selectedDevice;
        public PowerChekDeviceHost SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    NotifyPropertyChanged("SelectedDevice");

                    if (null != _selectedDevice)
                    {
                        // The stream is matched by comparing each available stream's
                        // ConnectionString with the device's ConnectionPathID. When nothing
                        // matches, SelectedStream stays null and both channels are unhooked. The
                        // Bluetooth status is refreshed on every change, and deselection clears
                        // it.
                        this.SelectedStream = _streamDisco.GetAvailableItems().FirstOrDefault(s => s.ConnectionString == (string)(object)_selectedDevice.ConnectionPathID);
                    }
                    else
                    {
                        this.SelectedStream = null;
                    }

                    RefreshBTStatus();
                }
            }
        }

        /// <summary>
        /// Null when no device is selected or the device reports no status.
        /// </summary>
        private PowerChekBluetoothStatus? _btStatus;
        public PowerChekBluetoothStatus? SelectedDeviceBTStatus
        {
            get { return _btStatus; }
            private set
            {
                if (_btStatus != value)
                {
                    _btStatus = value;
                    NotifyPropertyChanged("SelectedDeviceBTStatus");
                }
            }
        }
        #endregion

        #region Trace
        ObservableCollection<TraceMessageInfo> _messages;
        public ReadOnlyObservableCollection<TraceMessageInfo> Messages { get; private set; }
        public MessageFilter MessageFilter { get; private set; }

        private bool _autoScroll;
        public bool AutoScroll
        {
            get { return _autoScroll; }
            set
            {
                if (_autoScroll != value)
                {
                    _autoScroll = value;
                    NotifyPropertyChanged("AutoScroll");
                }
            }
        }

        public void ClearMessages()
        {
            _messages.Clear();
        }

        /// <summary>
        /// Write hex bytes to Bluetooth stream.  
        /// </summary>
        /// <param name="hex">This string will have any spaces removed.  The first two characters will be extracted and if possible parsed into a byte.
        /// This process is repeated until hex is empty.</param>
        public void WriteToBT(String hex)
        {
            WriteToStream(this.BTStream, hex);
        }

        /// <summary>
        /// Write hex bytes to USB stream.
        /// </summary>
        /// <param name="hex">See notes for WriteToBT.</param>
        public void WriteToUSB(String hex)
        {
            WriteToStream(this.USBStream, hex);
        }

        /// <summary>
        /// Does nothing when the channel has no stream or the text is blank. Spaces are removed,
        /// and an odd-length string is padded with a trailing zero: "A 1B" becomes "A1B0" and is
        /// sent as bytes A1 and B0. Any pair that is not hex makes int.Parse throw, and then
        /// nothing is sent.
        /// </summary>
        private static void WriteToStream(IMessageStream<byte[]> stream, String hex)
        {
            if(null != stream)
            {
                if (!String.IsNullOrWhiteSpace(hex))
                {
                    hex = hex.Trim().Replace(" ", "");

                    if (0 != (hex.Length % 2))
                    {
                        hex += "0";
                    }

                    List<byte> buffer = new List<byte>();
                    for (int i = 0; i < hex.Length - 1 && i < 15; i+=2)
                    {
                        buffer.Add((byte)int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber));
                    }

                    stream.Send(buffer.ToArray());
                }
            }
        }
        #endregion

        #region Available devices
        /// <summary>
        /// Obtained once for the type. Every event that may arrive on another thread passes through
        /// it before the observable collections are changed.
        /// </summary>
        static IThreadMarshaller _ThreadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

        /// <summary>
        /// Discovery may raise this on a worker thread. The handler then queues the same work
        /// asynchronously on the owning thread and returns, so the device is added after this
        /// handler returns.
        /// </summary>
        void devHostDisco_ItemArrived(object sender, OPMDeviceHost e)
        {
            if (_ThreadMarshaller.IsInvokeRequired())
            {
                _ThreadMarshaller.InvokeAsync(new Action<OPMDeviceHost>(OnDeviceArrived), e);
                return;
            }
            OnDeviceArrived(e);
        }

        /// <summary>
        /// Hosts that are not PowerChek hosts are ignored.
        /// </summary>
        void OnDeviceArrived(OPMDeviceHost opmDevHost)
        {
            if (opmDevHost is PowerChekDeviceHost)
            {
                var pckOsmosisDevice = opmDevHost as PowerChekDeviceHost;
                _availableDevices.Add(pckOsmosisDevice);
                if (null == this.SelectedDevice)
                {
                    SelectedDevice = pckOsmosisDevice;
                }
            }
        }

        void devHostDisco_ItemRemoved(object sender, OPMDeviceHost e)
        {
            if (_ThreadMarshaller.IsInvokeRequired())
            {
                _ThreadMarshaller.InvokeAsync(new Action<OPMDeviceHost>(OnDeviceRemoved), e);
                return;
            }
            OnDeviceRemoved(e);
        }

        /// <summary>
        /// Removing the selected host clears the selection, which in turn drops its stream and its
        /// Bluetooth status.
        /// </summary>
        void OnDeviceRemoved(OPMDeviceHost opmDevHost)
        {
            if (opmDevHost is PowerChekDeviceHost)
            {
                var pckOsmosisDevice = opmDevHost as PowerChekDeviceHost;
                _availableDevices.Remove(pckOsmosisDevice);
                if(pckOsmosisDevice == this.SelectedDevice)
                {
                    SelectedDevice = null;
                }
            }
        }

        #endregion

        private PowerChekCompositeStream _selectedStream;
        /// <summary>
        /// Private, and set only by SelectedDevice. Subscribing to the composite stream's
        /// PropertyChanged lets the model follow the channels when the stream swaps its Bluetooth
        /// or USB object.
        /// </summary>
        private PowerChekCompositeStream SelectedStream
        {
            get { return _selectedStream; }
            set
            {
                if (_selectedStream != value)
                {
                    if (null != _selectedStream)
                    {
                        _selectedStream.PropertyChanged -= pckStream_PropertyChanged;
                    }

                    _selectedStream = value;

                    if (null != _selectedStream)
                    {
                        _selectedStream.PropertyChanged += pckStream_PropertyChanged;

                        this.BTStream = _selectedStream.BTStream;
                        this.USBStream = _selectedStream.USBStream;
                    }
                    else
                    {
                        this.BTStream = null;
                        this.USBStream = null;
                    }
                }
            }
        }

        #region SelectedStream
        /// <summary>
        /// When the composite stream replaces a channel, the matching property rehooks to the new
        /// object. The Bluetooth status is then read again, since either change may affect it.
        /// </summary>
        void pckStream_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var stream = sender as PowerChekCompositeStream;
            if (null != stream)
            {
                switch (e.PropertyName)
                {
                    case "BTStream":
                        this.BTStream = stream.BTStream;
                        RefreshBTStatus();
                        break;
                    case "USBStream":
                        this.USBStream = stream.USBStream;
                        RefreshBTStatus();
                        break;
                    default:
                        break;
                }
            }
            
        }

        private PowerChekBTStream2 _btStream;
        /// <summary>
        /// Setting a new channel detaches the previous channel's handlers first, so messages from a
        /// replaced channel no longer reach the trace.
        /// </summary>
        private PowerChekBTStream2 BTStream
        {
            get { return _btStream; }
            set
            {
                if (_btStream != value)
                {
                    if (null != _btStream)
                    {
                        _btStream.MessageReceived -= btStream_DataRead;
                        _btStream.MessageSent -= btStream_DataWritten;
                    }

                    _btStream = value;

                    if (null != _btStream)
                    {
                        _btStream.MessageReceived += btStream_DataRead;
                        _btStream.MessageSent += btStream_DataWritten;
                    }
                }
            }
        }

        private HIDByteStream _usbStream;
        private HIDByteStream USBStream
        {
            get { return _usbStream; }
            set
            {
                if (_usbStream != value)
                {
                    if (null != _usbStream)
                    {
                        _usbStream.MessageReceived -= usbStream_DataRead;
                        _usbStream.MessageSent -= usbStream_DataWritten;
                    }

                    _usbStream = value;

                    if (null != _usbStream)
                    {
                        _usbStream.MessageReceived += usbStream_DataRead;
                        _usbStream.MessageSent += usbStream_DataWritten;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// GetBluetoothStatus tells through its return value whether it obtained a status; false is
        /// shown as null.
        /// </summary>
        void RefreshBTStatus()
        {
            PowerChekBluetoothStatus btStatus;
            if (null != _selectedDevice && _selectedDevice.GetBluetoothStatus(out btStatus))
            {
                SelectedDeviceBTStatus = btStatus;
            }
            else
            {
                SelectedDeviceBTStatus = null;
            }
        }

        #region Internal Stream IO
        /// <summary>
        /// Each handler tags the message with its direction (sent or received) and its channel
        /// (Bluetooth or USB), which MessageFilter later checks.
        /// </summary>
        void btStream_DataRead(object sender, byte[] msg) { AddMessage(GetMessage(msg, false, true)); }
        void btStream_DataWritten(object sender, byte[] msg) { AddMessage(GetMessage(msg, true, true)); }
        void usbStream_DataRead(object sender, byte[] msg) { AddMessage(GetMessage(msg, false, false)); }
        void usbStream_DataWritten(object sender, byte[] msg) { AddMessage(GetMessage(msg, true, false)); }
        /// <summary>
        /// When called off the owning thread, this method queues itself again with the same
        /// message, so the Add always runs on the owning thread.
        /// </summary>
        void AddMessage(TraceMessageInfo message)
        {
            if (_ThreadMarshaller.IsInvokeRequired())
            {
                _ThreadMarshaller.InvokeAsync(new Action<TraceMessageInfo>(AddMessage), message);
                return;
            }
            _messages.Add(message);
        }
        #endregion

        /// <summary>
        ///		Cleanup.
        /// </summary>
        public void Dispose()
        {
            // Clearing the selection first unhooks the stream and channel handlers through the
            // setters. The filter is disposed, dropping its subscribers, before it is stored and
            // saved along with the auto-scroll flag.
            this.SelectedDevice = null;

            _devHostDisco.ItemArrived -= devHostDisco_ItemArrived;
            _devHostDisco.ItemRemoved -= devHostDisco_ItemRemoved;

            _SimpleStorage["AutoScroll"] = this.AutoScroll;

            this.MessageFilter.Dispose();
            _SimpleStorage["MessageFilter"] = this.MessageFilter;
            _SimpleStorage.Save();
        }

        /// <summary>
        /// Expects a non-empty array, because the first byte, written as two upper-case hex digits,
        /// is the message type that MessageFilter matches. Example: bytes {0xB3, 0x01} give type
        /// "B3" and text "B3 01".
        /// </summary>
        private TraceMessageInfo GetMessage(byte[] bytes, bool outgoing, bool bluetooth)
        {
            String msgType = String.Format("{0:X2}", bytes[0]);
            String msgString = FormatByteArray(bytes);
            return new TraceMessageInfo(msgType, msgString, outgoing, bluetooth);
        }

        private static String FormatByteArray(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++)
            {
                sb.AppendFormat("{0:X2} ", bytes[i]);
            }
            // TrimEnd with an empty array trims white space, which removes the space appended
            // after the last byte.
            return sb.ToString().TrimEnd(new char[]{});
        }

        private static EVTARA.FIT.DotNetCommons.SimpleStorage _SimpleStorage;
    }
}
