/*
 * Merges per-transport SCF streams into one SCFCompositeStream per device, publishing these as
 * discovery items keyed by serial number. It can be fed by a single
 * IDiscovery<SCFBinaryMsgStream>, optionally filtered by hardware ID or device family, whose
 * streams are routed by their ConnectionType. Or it can be fed by separate com port, TCP and
 * optional Bluetooth byte-stream discoveries, each wrapped in an SCFBinaryMsgStreamDiscovery.
 * Every arrival and removal ends in one of the On*StreamAdded/Removed methods, which dispose and
 * report unresponsive streams, attach or detach the link under its name, and keep USB as the
 * preferred input/output. A composite is added to Items when its first link arrives and removed
 * when its last link goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Devices;

namespace EVTARA.FIT.SmartClassFiber
{
    /// <summary>
    /// A stream discovery class that provides the discovery of Smart Class Fiber instruments that have ISCFBinaryMsgStream interfaces.
    /// </summary>
    public class SCFCompositeStreamDiscovery : DiscoveryBase<ISCFBinaryMsgStream, string>
    {
        /// <summary>
        /// Set only by the three-discovery constructor; _btDisco stays null when no Bluetooth
        /// discovery is given.
        /// </summary>
        SCFBinaryMsgStreamDiscovery _comPortDisco;
        SCFBinaryMsgStreamDiscovery _tcpDisco;
        SCFBinaryMsgStreamDiscovery _btDisco;
        /// <summary>
        /// Set only by the constructors that take a single SCFBinaryMsgStream discovery.
        /// </summary>
        IDiscovery<SCFBinaryMsgStream> _streamDisco;
        ISet<HardwareID> _hardwareIDs;
        /// <summary>
        /// Null means no hardware ID filtering; otherwise streams with a different HardwareID are
        /// ignored both on arrival and on removal.
        /// </summary>
        HardwareID? _hardwareIDFilter;

        /// <summary>
        /// Triggered when a device has been detected, but does not respond to query
        /// </summary>
        public event EventHandler UnresponsiveDeviceArrived;

        /// <summary>
        /// Initializes a new instance of the <see cref="SCFCompositeStreamDiscovery"/> class.
        /// </summary>
        /// <param name="msgStreamDisco">The message stream discovery.</param>
        /// <param name="hardwareID">The hardware ID.</param>
        /// <param name="unresponsiveDeviceHandler">The UnresponsiveDeviceArrived event handler.</param>
        public SCFCompositeStreamDiscovery(IDiscovery<SCFBinaryMsgStream> msgStreamDisco, HardwareID? hardwareID = null, EventHandler unresponsiveDeviceHandler = null)
            : base(stream => stream.SerialNumber)
        {
            if (msgStreamDisco == null) throw new ArgumentNullException("msgStreamDisco");

            _streamDisco = msgStreamDisco;
            _hardwareIDFilter = hardwareID;
            if (unresponsiveDeviceHandler != null)
            {
                UnresponsiveDeviceArrived += unresponsiveDeviceHandler;
            }

            // Streams that are already available are merged before the arrival and removal
            // handlers are attached.
            foreach (var stream in _streamDisco.GetAvailableItems())
            {
                OnStreamAdded(stream);
            }
            _streamDisco.ItemArrived += streamDisco_ItemArrived;
            _streamDisco.ItemRemoved += streamDisco_ItemRemoved;
        }

        /// <summary>
        /// Joins only the streams of one device family.
        /// </summary>
        public SCFCompositeStreamDiscovery(IDiscovery<SCFBinaryMsgStream> msgStreamDisco, DeviceFamily deviceFamily, EventHandler unresponsiveDeviceHandler = null)
            : this(FilterByFamily(msgStreamDisco, deviceFamily), (HardwareID?)null, unresponsiveDeviceHandler)
        {
        }

        private static IDiscovery<SCFBinaryMsgStream> FilterByFamily(IDiscovery<SCFBinaryMsgStream> msgStreamDisco, DeviceFamily deviceFamily)
        {
            // The family check runs inside DiscoveryFilter, so this path always passes a null
            // hardware ID filter to the main constructor.
            return new DiscoveryFilter<SCFBinaryMsgStream>(msgStreamDisco, s => s.DeviceFamily == deviceFamily);
        }

        /// <summary>
        /// Creates a composite stream discovery around existing com port, TCP, and BT IDiscovery instances. 
        /// </summary>
        /// <param name="comPortDisco">Original serial port based discovery.</param>
        /// <param name="tcpDisco">Original TCP based discovery.</param>
        /// <param name="btDisco">Original BT based discovery.</param>
        public SCFCompositeStreamDiscovery(IDiscovery<IMessageStream<byte[]>> comPortDisco, IDiscovery<IMessageStream<byte[]>> tcpDisco, IDiscovery<IMessageStream<byte[]>> btDisco, EventHandler unresponsiveDeviceHandler = null)
            : base(stream => stream.SerialNumber)
        {
            // btDisco is optional; when it is null, Bluetooth links are never watched.
            if (comPortDisco == null) throw new ArgumentNullException("comPortDisco");
            if (tcpDisco == null) throw new ArgumentNullException("tcpDisco");
            if (unresponsiveDeviceHandler != null)
            {
                UnresponsiveDeviceArrived += unresponsiveDeviceHandler;
            }

            _comPortDisco = new SCFBinaryMsgStreamDiscovery(comPortDisco, populateDeviceInfo: true);
            _tcpDisco = new SCFBinaryMsgStreamDiscovery(tcpDisco, populateDeviceInfo: true);

            // As in the single-discovery constructor, existing streams are processed before
            // subscribing to later arrivals and removals.
            foreach(var st in _comPortDisco.GetAvailableItems())
            {
                OnComPortStreamAdded(st);
            }

            foreach (var st in _tcpDisco.GetAvailableItems())
            {
                OnTCPStreamAdded(st);
            }

            _comPortDisco.ItemArrived += this.comPortDisco_ItemArrived;
            _comPortDisco.ItemRemoved += this.comPortDisco_ItemRemoved;

            _tcpDisco.ItemArrived += this.tcpDisco_ItemArrived;
            _tcpDisco.ItemRemoved += this.tcpDisco_ItemRemoved;

            if (btDisco != null)
            {
                _btDisco = new SCFBinaryMsgStreamDiscovery(btDisco, populateDeviceInfo: true);
                foreach (var st in _btDisco.GetAvailableItems())
                {
                    OnBTStreamAdded(st);
                }

                _btDisco.ItemArrived += this.btDisco_ItemArrived;
                _btDisco.ItemRemoved += this.btDisco_ItemRemoved;
            }
        }

        void comPortDisco_ItemArrived(object sender, SCFBinaryMsgStream e)
        {
            OnComPortStreamAdded(e);
        }

        void comPortDisco_ItemRemoved(object sender, SCFBinaryMsgStream e)
        {
            OnComPortStreamRemoved(e);
        }

        void tcpDisco_ItemArrived(object sender, SCFBinaryMsgStream e)
        {
            OnTCPStreamAdded(e);
        }

        void tcpDisco_ItemRemoved(object sender, SCFBinaryMsgStream e)
        {
            OnTCPStreamRemoved(e);
        }

        void btDisco_ItemArrived(object sender, SCFBinaryMsgStream e)
        {
            OnBTStreamAdded(e);
        }

        void btDisco_ItemRemoved(object sender, SCFBinaryMsgStream e)
        {
            OnBTStreamRemoved(e);
        }

        void streamDisco_ItemArrived(object sender, SCFBinaryMsgStream e)
        {
            OnStreamAdded(e);
        }

        void streamDisco_ItemRemoved(object sender, SCFBinaryMsgStream e)
        {
            OnStreamRemoved(e);
        }

        void OnStreamAdded(SCFBinaryMsgStream msgStream)
        {
            // Routing uses exact equality on ConnectionType. Wifi and TCP both go to the "TCP"
            // slot, and a value carrying any other flag combination matches no branch and is
            // dropped.
            if (_hardwareIDFilter.HasValue && _hardwareIDFilter.Value != msgStream.HardwareID) { return; }

            if (msgStream.ConnectionType == ConnectionType.USB)
            {
                OnComPortStreamAdded(msgStream);
            }
            else if (msgStream.ConnectionType == ConnectionType.Wifi || msgStream.ConnectionType == ConnectionType.TCP)
            {
                OnTCPStreamAdded(msgStream);
            }
            else if (msgStream.ConnectionType == ConnectionType.Bluetooth)
            {
                OnBTStreamAdded(msgStream);
            }
        }

        void OnStreamRemoved(SCFBinaryMsgStream msgStream)
        {
            // The filter is applied again, so a stream rejected on arrival never touches Items on
            // removal.
            if (_hardwareIDFilter.HasValue && _hardwareIDFilter.Value != msgStream.HardwareID) { return; }

            if (msgStream.ConnectionType == ConnectionType.USB)
            {
                OnComPortStreamRemoved(msgStream);
            }
            else if (msgStream.ConnectionType == ConnectionType.Wifi || msgStream.ConnectionType == ConnectionType.TCP)
            {
                OnTCPStreamRemoved(msgStream);
            }
            else if (msgStream.ConnectionType == ConnectionType.Bluetooth)
            {
                OnBTStreamRemoved(msgStream);
            }
        }

        void OnComPortStreamAdded(SCFBinaryMsgStream comPortStream)
        {
            // An unresponsive USB stream is reported and disposed here and is never attached to a
            // composite.
            if (comPortStream.IsNotResponding)
            {
                if (UnresponsiveDeviceArrived != null)
                {
                    UnresponsiveDeviceArrived(this, EventArgs.Empty);
                }
                // Stream is being disposed since it is not responsive - calling AddItem would 
                //  cause a ObjecDisposedException when the Byte Stream tries to read from the
                //  serial port.
                comPortStream.Dispose();
                return;
            }

            bool newCompositeStreamCreated = false;
            bool deviceWillReboot = false;
            SCFCompositeStream compositeStream;
            // A known serial number means the device already has a TCP or BT link. The same
            // composite is reused, and the flag marks that the ULK message must be sent.
            if (Items.ContainsKey(comPortStream.SerialNumber))
            {
                compositeStream = (SCFCompositeStream)Items[comPortStream.SerialNumber];
                deviceWillReboot = true;
            }
            else
            {
                compositeStream = NewCompositeStream(comPortStream);
                newCompositeStreamCreated = true;
            }


            compositeStream.AddStream("USB", comPortStream);
            // USB always takes input and output, even when a TCP or BT link is currently selected.
            compositeStream.SetInput("USB");
            compositeStream.SetOutput("USB");

            if (deviceWillReboot)
            {
                // This is sent after SetOutput("USB"), so it goes out over the new USB link.
                compositeStream.Send(new SCFBinaryMessage(null, Encoding.UTF8.GetBytes("\rULK\r")));
            }

            if (newCompositeStreamCreated)
            {
                // AddItem runs only after the link is attached and selected, so ItemArrived
                // subscribers receive a routable stream.
                AddItem(compositeStream);
            }
        }

        static SCFCompositeStream NewCompositeStream(SCFBinaryMsgStream stream)
        {
            // The first link's identity values become the composite's fixed identity, and the
            // serial number doubles as the Items key.
            return new SCFCompositeStream()
                {
                    DeviceType = stream.DeviceType, Model = stream.Model, SerialNumber = stream.SerialNumber, FirmwareVersion = stream.FirmwareVersion
                };
        }

        void OnComPortStreamRemoved(SCFBinaryMsgStream comPortStream)
        {
            // stream.SerialNumber may be null if the device was never responsive, so check it so that we don't throw
            //  a KeyNotFoundException
            if (comPortStream.SerialNumber != null && Items.ContainsKey(comPortStream.SerialNumber))
            {
                var compositeStream = (SCFCompositeStream)Items[comPortStream.SerialNumber];
                compositeStream.RemoveStream("USB");
                // With no links left, the composite is dropped from Items. Otherwise routing moves
                // to a remaining link.
                if (compositeStream.StreamCount == 0)
                {
                    RemoveItem(compositeStream);
                }
                else
                {
                    // TCP is preferred over BT when both remain.
                    if (compositeStream.TCPStream != null) 
                    {
                        //device will reboot to attach through its TCP interface
                        compositeStream.SetInput("TCP"); 
                        compositeStream.SetOutput("TCP");
                    }
                    else if (compositeStream.BTStream != null)
                    {
                        //device will reboot to attach through its BT interface
                        compositeStream.SetInput("BT"); 
                        compositeStream.SetOutput("BT");
                    }
                    // This is sent after the output has been switched, so it travels over the
                    // remaining TCP or BT link. If neither exists, the output is left unchanged.
                    compositeStream.Send(new SCFBinaryMessage(null, Encoding.UTF8.GetBytes("\rULK\r")));
                }
            }
        }

        void OnTCPStreamAdded(SCFBinaryMsgStream tcpStream)
        {
            if (tcpStream.IsNotResponding)
            {
                // Only the first composite in Items is checked. The unresponsive event is
                // suppressed when that composite already has a USB link, and the TCP stream is
                // disposed either way.
                var compositeStreams = Items.Values.OfType<SCFCompositeStream>().FirstOrDefault();
                if (compositeStreams == null || !compositeStreams.StreamNames.Contains("USB"))
                {
                    if (UnresponsiveDeviceArrived != null)
                    {
                        UnresponsiveDeviceArrived(this, EventArgs.Empty);
                    }
                }
                // Stream is being disposed since it is not responsive - calling AddItem would 
                //  cause a ObjecDisposedException when the Byte Stream tries to read from the
                //  TCP socket.
                tcpStream.Dispose();
                return;
            }

            bool newCompositeStreamCreated = false;
            SCFCompositeStream compositeStream;
            if (Items.ContainsKey(tcpStream.SerialNumber))
            {
                compositeStream = (SCFCompositeStream)Items[tcpStream.SerialNumber];
            }
            else
            {
                compositeStream = NewCompositeStream(tcpStream);
                newCompositeStreamCreated = true;
            }

            // Heartbeat is enabled before AddStream subscribes to the link, so its LostHeartbeat
            // and RegainedHeartbeat events reach this composite's subscribers.
            tcpStream.IsHeartbeatEnabled = true;
            compositeStream.AddStream("TCP", tcpStream);
            // USB keeps priority. For example, if a composite already has "USB", a new TCP link is
            // attached but input and output stay on USB.
            if (!compositeStream.StreamNames.Contains("USB"))
            {
                compositeStream.SetInput("TCP");
                compositeStream.SetOutput("TCP");
            }
            if (newCompositeStreamCreated)
            {
                AddItem(compositeStream);
            }
        }

        void OnTCPStreamRemoved(SCFBinaryMsgStream tcpStream)
        {
            // stream.SerialNumber may be null if the device was never responsive, so check it so that we don't throw
            //  a KeyNotFoundException
            if (tcpStream.SerialNumber != null && Items.ContainsKey(tcpStream.SerialNumber))
            {
                var compositeStream = (SCFCompositeStream)Items[tcpStream.SerialNumber];
                // Unlike USB removal, this neither re-routes nor sends a message. The composite is
                // only dropped when it has no links left.
                compositeStream.RemoveStream("TCP");
                if (compositeStream.StreamCount == 0)
                {
                    RemoveItem(compositeStream);
                }
            }
        }

        void OnBTStreamAdded(SCFBinaryMsgStream btStream)
        {
            if (btStream.IsNotResponding)
            {
                // This mirrors the TCP path: an unresponsive BT stream is reported unless the
                // first composite has a USB link, and it is disposed either way.
                var compositeStreams = Items.Values.OfType<SCFCompositeStream>().FirstOrDefault();
                if (compositeStreams == null || !compositeStreams.StreamNames.Contains("USB"))
                {
                    if (UnresponsiveDeviceArrived != null)
                    {
                        UnresponsiveDeviceArrived(this, EventArgs.Empty);
                    }
                }
                // Stream is being disposed since it is not responsive - calling AddItem would 
                //  cause a ObjecDisposedException when the Byte Stream tries to read from the
                //  Bluetooth connection.
                btStream.Dispose();
                return;
            }

            bool newCompositeStreamCreated = false;
            SCFCompositeStream compositeStream;
            if (Items.ContainsKey(btStream.SerialNumber))
            {
                compositeStream = (SCFCompositeStream)Items[btStream.SerialNumber];
            }
            else
            {
                compositeStream = NewCompositeStream(btStream);
                newCompositeStreamCreated = true;
            }

            btStream.IsHeartbeatEnabled = true;
            compositeStream.AddStream("BT", btStream);
            // Without USB, the most recently added TCP or BT link takes input and output. For
            // example, a BT arrival after TCP moves routing to BT.
            if (!compositeStream.StreamNames.Contains("USB"))
            {
                compositeStream.SetInput("BT");
                compositeStream.SetOutput("BT");
            }
            if (newCompositeStreamCreated)
            {
                AddItem(compositeStream);
            }
        }

        void OnBTStreamRemoved(SCFBinaryMsgStream btStream)
        {
            // stream.SerialNumber may be null if the device was never responsive, so check it so that we don't throw
            //  a KeyNotFoundException
            if (btStream.SerialNumber != null && Items.ContainsKey(btStream.SerialNumber))
            {
                var compositeStream = (SCFCompositeStream)Items[btStream.SerialNumber];
                // As with TCP, the remaining routing is left as it is, and the composite leaves
                // Items once its last link is removed.
                compositeStream.RemoveStream("BT");
                if (compositeStream.StreamCount == 0)
                {
                    RemoveItem(compositeStream);
                }
            }
        }
    }
}
