/*
 * Merges Bluetooth and USB HID streams into one PowerChekIOStream per device serial number. A new
 * stream is asked for its serial number over the stream itself. The stream is then attached to the
 * existing item for that serial or starts a new one. An item is removed only once neither
 * transport remains. HID streams that are not PowerChekHIDStream are passed through unchanged to
 * _hidDiscoHelper, and this class re-publishes them through its explicit IDiscovery<HIDIOStream>
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Logging;
using EVTARA.FIT.DotNetCommons.Collections;
using System.Threading;
using System.Management;
using EVTARA.FIT.Devices;
using InTheHand.Net;
using LibUsbDotNet;
using LibUsbDotNet.DeviceNotify.Info;
using LibUsbDotNet.DeviceNotify;

namespace EVTARA.FIT.USBPowerMeter
{
    public class PowerChekIOStreamDiscovery : DiscoveryBase<PowerChekIOStream, uint>, IDiscovery<HIDIOStream>
    {
        private ILogger Logger = LoggingService.GetLogger(typeof(PowerChekIOStreamDiscovery).Name);

        private IDiscovery<BluetoothStream> _btStreamDisco;
        private IDiscovery<HIDIOStream> _usbStreamDisco;
        /// <summary>
        /// Holds the non-PowerChek HID streams that this class re-publishes as an
        /// IDiscovery&lt;HIDIOStream&gt;.
        /// </summary>
        private DiscoveryHelper<HIDIOStream, String> _hidDiscoHelper;
        /// <summary>
        /// Remembers which serial each Bluetooth address reported, because removal has to find the
        /// item without querying the departing stream.
        /// </summary>
        private IDictionary<BluetoothAddress, UInt32> _btAddressToSerNoMap;
		/// <summary>
		/// Same lookup for USB streams, keyed by connection path.
		/// </summary>
		private IDictionary<String, UInt32> _hidPathToSerNoMap;

        /// <summary>
        /// Items are keyed by serial number. Streams already present are replayed, USB first,
        /// before both discoveries' events are subscribed.
        /// </summary>
        public PowerChekIOStreamDiscovery(IDiscovery<BluetoothStream> btStreamDisco, IDiscovery<HIDIOStream> usbStreamDisco) : 
            base(pck => pck.SerialNumber)
        {
            _btStreamDisco = btStreamDisco;
            _usbStreamDisco = usbStreamDisco;
			_hidDiscoHelper = new DiscoveryHelper<HIDIOStream, string>(str => (String)str.ConnectionPathID);

            _btAddressToSerNoMap = new Dictionary<BluetoothAddress, uint>();
			_hidPathToSerNoMap = new Dictionary<String, UInt32>();

            foreach (HIDIOStream stream in usbStreamDisco.GetAvailableItems())
            {
                OnUSBStreamArrived(stream);
            }

            foreach (BluetoothStream stream in btStreamDisco.GetAvailableItems())
            {
                OnBTStreamArrived(stream);
            }

            btStreamDisco.ItemArrived += new EventHandler45<BluetoothStream>(btStreamDisco_ItemArrived);
            btStreamDisco.ItemRemoved += new EventHandler45<BluetoothStream>(btStreamDisco_ItemRemoved);

            usbStreamDisco.ItemArrived += new EventHandler45<HIDIOStream>(usbStreamDisco_ItemArrived);
            usbStreamDisco.ItemRemoved += new EventHandler45<HIDIOStream>(usbStreamDisco_ItemRemoved);
        }
        
        private void btStreamDisco_ItemArrived(object sender, BluetoothStream e)
        {
            OnBTStreamArrived(e);
        }

        private void btStreamDisco_ItemRemoved(object sender, BluetoothStream e)
        {
            OnBTStreamRemoved(e);
        }

        private void usbStreamDisco_ItemArrived(object sender, HIDIOStream e)
        {
            OnUSBStreamArrived(e);
        }

        private void usbStreamDisco_ItemRemoved(object sender, HIDIOStream e)
        {
            OnUSBStreamRemoved(e);
        }
        
        private void OnBTStreamArrived(BluetoothStream btStream)
        {
            if (!btStream.IsOpen)
            {
                    btStream.Open();
            }
            // Asks once, and on timeout asks a second time, so a silent device can block this call
            // for about two seconds before being ignored.
            UInt32? serialNo = GetSerialNumber(btStream);
            if (!serialNo.HasValue)
            {
                serialNo = GetSerialNumber(btStream);
            }

            if (serialNo.HasValue)
            {
                _btAddressToSerNoMap[btStream.DeviceInfo.DeviceAddress] = serialNo.Value;

                // Example: serial 42 already known over USB gets this Bluetooth stream attached to
                // the same item instead of a second item.
                if (Items.ContainsKey(serialNo.Value))
                {
                    Items[serialNo.Value].BTStream = btStream;
                }
                else
                {
                    PowerChekIOStream newPck = new PowerChekIOStream(btStream);
                    newPck.SerialNumber = serialNo.Value;
                    this.AddItem(newPck);
                }
            }
            else
            {
                Logger.Warn("Failed to retrieve serial number from newly arrived BluetoothStream. Ignoring stream.");
            }
        }

        private void OnBTStreamRemoved(BluetoothStream btStream)
        {
            BluetoothAddress address = btStream.DeviceInfo.DeviceAddress;

            // Addresses that never reported a serial have no item, so their removal is ignored.
            if (!_btAddressToSerNoMap.ContainsKey(address))
            {
                return;
            }

            UInt32 serialNumber = _btAddressToSerNoMap[address];
            _btAddressToSerNoMap.Remove(address);

            if (!Items.ContainsKey(serialNumber))
            {
                return;
            }

            PowerChekIOStream pcs = Items[serialNumber];

            pcs.BTStream = null;

            // The item stays while its USB stream is still attached. It is removed only when both
            // transports are gone.
            if (pcs.USBStream == null)
            {
				RemoveItem(pcs);
            }
        }

        private void OnUSBStreamArrived(HIDIOStream usbStream)
        {
            PowerChekHIDStream pcStream = usbStream as PowerChekHIDStream;
			
            if (pcStream != null)
            {
                // Unlike the Bluetooth path, there is a single serial query, and a failure drops
                // the stream without a log entry.
                if (!usbStream.IsOpen)
                {
                    usbStream.Open();
                }
                UInt32? serialNo = GetSerialNumber(usbStream);

				if (serialNo.HasValue)
				{
					_hidPathToSerNoMap[(String)usbStream.ConnectionPathID] = serialNo.Value;
                    if (Items.ContainsKey(serialNo.Value))
                    {
                        Items[serialNo.Value].USBStream = usbStream;
                    }
                    else
                    {
                        PowerChekIOStream newPck = new PowerChekIOStream(usbStream);
                        newPck.SerialNumber = serialNo.Value;
                        this.AddItem(newPck);
                    }     
				}
            }
            else
            {
                // Any other HID stream is handed to the helper, which raises the re-published
                // ItemArrived event.
                _hidDiscoHelper.AddItem(usbStream);
            }
        }

        private void OnUSBStreamRemoved(HIDIOStream usbStream)
        {
			PowerChekHIDStream pcStream = usbStream as PowerChekHIDStream;
			
            if (pcStream != null)
            {

				String path = (String)usbStream.ConnectionPathID;

				// Paths that never reported a serial have no PowerChek item to update.
				if (!_hidPathToSerNoMap.ContainsKey(path))
				{
					return;
				}

				UInt32 serialNumber = _hidPathToSerNoMap[path]; 

				if (!Items.ContainsKey(serialNumber))
				{
					return;
				}

				PowerChekIOStream pcs = Items[serialNumber];

				pcs.USBStream = null;

				if (pcs.BTStream == null)
				{
					RemoveItem(pcs);
				}
			}
            else
            {
                _hidDiscoHelper.RemoveItem(usbStream);
            }
        }

        /// <summary>
        /// Subscribes to DataRead before writing byte 120, so the reply cannot arrive unobserved.
        /// The reply must be at least 6 bytes and start with that same byte. The serial is the
        /// UInt32 at offset 2, read in machine byte order.
        /// </summary>
        private static UInt32? GetSerialNumber(IDeviceIOStream stream)
        {
            UInt32? serialNo = null;
            var readWait = new ManualResetEvent(false);
            EventHandler<DataEventArgs> src = delegate(object o, DataEventArgs e)
            {
                // Example: a reply of 120, 0, 42, 0, 0, 0 yields 42 on a little-endian machine.
                // Shorter replies or other first bytes are ignored, and the wait continues.
                if (e.Bytes.Length >= 6 && e.Bytes[0] == 120)
                {
                    serialNo = BitConverter.ToUInt32(e.Bytes, 2);
                    readWait.Set();
                }
            };
            ((IDeviceInputStream)stream).DataRead += src;
            ((IDeviceOutputStream)stream).Write(new byte[] { 120 }, 0, 1);
            // Waits at most 1000 ms. On timeout serialNo is still null, so the caller receives
            // null.
            readWait.WaitOne(1000);
            ((IDeviceInputStream)stream).DataRead -= src;
            
            return serialNo;
        }

		#region IDiscovery<HIDIOStream> Members

        /// <summary>
        /// The explicit members expose only the passed-through non-PowerChek HID streams, keeping
        /// them apart from the PowerChekIOStream items of the base class.
        /// </summary>
        IEnumerable<HIDIOStream> IDiscovery<HIDIOStream>.GetAvailableItems()
        {
            return _hidDiscoHelper.GetAvailableItems();
        }

        event EventHandler45<HIDIOStream> IDiscovery<HIDIOStream>.ItemArrived
        {
            add { _hidDiscoHelper.ItemArrived += value; }
            remove { _hidDiscoHelper.ItemArrived -= value; }
        }

        event EventHandler45<HIDIOStream> IDiscovery<HIDIOStream>.ItemRemoved
        {
            add { _hidDiscoHelper.ItemRemoved += value; }
            remove { _hidDiscoHelper.ItemRemoved -= value; }
        }

		#endregion
	}
}
