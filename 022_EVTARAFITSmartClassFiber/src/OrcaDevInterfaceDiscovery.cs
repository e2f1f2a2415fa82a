/*
 * Turns serial message streams into device objects. For each stream whose device type is not one
 * of the ignored types, it builds an OrcaHandsetDevHost and, depending on that host's DeviceType,
 * OPM, PCM and BTM interfaces, then publishes them through three IDiscovery views. Streams come
 * either from a COM port watcher filtered by hardware IDs, wrapped by SCFBinaryMsgStream.Get, or
 * from an injected message stream discovery; arrivals go through AddMsgStream and removals through
 * RemoveMsgStream. Everything created for one stream is kept under its connection string, so
 * removal and Dispose can find and release it. For some models, a host's PropertyChanged handler
 * adds or drops the OPM interface while the stream stays connected.
 */
namespace EVTARA.FIT.SmartClassFiber {
    using EVTARA.FIT.Communication;
    using EVTARA.FIT.Communication.Discovery;
    using EVTARA.FIT.Communication.Streams;
    using EVTARA.FIT.Devices;
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.DotNetCommons.Collections;
    using EVTARA.FIT.DotNetCommons.Threading;
    using EVTARA.FIT.FiberChek.Microscopes;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.USBPowerMeter;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using OrcaDeviceType = EVTARA.FIT.SmartClassFiber.SCFDeviceType;

    public class OrcaDevInterfaceDiscovery : IDiscovery<IOPMDeviceInterface>, IDiscovery<IMicroscopeDevInterface>, IOrcaHandsetDevHostDiscovery, IDiscovery<OrcaHandsetDevHost>
    {
        /// <summary>
        /// Starting from an empty delegate lets AddMsgStream and RemoveMsgStream invoke these
        /// events without a null check, even when nobody has subscribed or every subscriber has
        /// left.
        /// </summary>
        private EventHandler45<OrcaHandsetDevHost> _orcaArrivedEvent = delegate {};
        private EventHandler45<OrcaHandsetDevHost> _orcaRemovedEvent = delegate {};
        private static ILogger Logger = LoggingService.GetLogger(typeof(OrcaDevInterfaceDiscovery));
        /// <summary>
        /// These helpers back the OPM and microscope discovery views; PCM and BTM interfaces both
        /// go into _micHelper.
        /// </summary>
        private DiscoveryHelper<IOPMDeviceInterface, object> _opmHelper;
        private DiscoveryHelper<IMicroscopeDevInterface, object> _micHelper;
        private COMPortStreamDiscovery _comPortStreamDisco;
        private IDiscovery<ISCFBinaryMsgStream> _msgStreamDisco;
        /// <summary>
        /// Every object built for one connection string, the host and its interfaces, is listed
        /// under that string. RemoveMsgStream and Dispose walk these lists, and AddMsgStream
        /// indexes a new key directly, relying on the factory given in the constructor for its
        /// list.
        /// </summary>
        private AutoAddDictionary<string, List<object>> _portNameToDeviceMap;
        /// <summary>
        /// _orcaDevHostMap and _msgStreamMap are filled together in AddMsgStream and cleared
        /// together in RemoveMsgStream, keyed by the same connection string as
        /// _portNameToDeviceMap.
        /// </summary>
        private Dictionary<string, OrcaHandsetDevHost> _orcaDevHostMap;
        private Dictionary<string, ISCFBinaryMsgStream> _msgStreamMap = new Dictionary<string, ISCFBinaryMsgStream>();
        private IThreadMarshaller _threadMarshaller;

        public OrcaDevInterfaceDiscovery()
        {
            // Each helper is handed a selector that returns the item's ConnectionPathID.
            this._opmHelper = new DiscoveryHelper<IOPMDeviceInterface, object>(opm => opm.ConnectionPathID);
            this._micHelper = new DiscoveryHelper<IMicroscopeDevInterface, object>(mic => mic.ConnectionPathID);
            this._portNameToDeviceMap = new AutoAddDictionary<string, List<object>>(() => new List<object>());
            this._orcaDevHostMap = new Dictionary<string, OrcaHandsetDevHost>();
            // Only COM ports matching the Orca, Sturgeon or Tantor hardware ID lists are watched;
            // the three lists are joined into one sequence.
            this._comPortStreamDisco = new COMPortStreamDiscovery(HardwareIDs.Orca.Concat<HardwareID>(HardwareIDs.Sturgeon.Concat<HardwareID>(HardwareIDs.Tantor)));
            // Ports already present are added before the arrival and removal handlers are
            // attached; ports that appear later come through those handlers.
            foreach (COMPortStream stream in this._comPortStreamDisco.GetAvailableItems())
            {
                this.AddByteStream(stream);
            }
            this._comPortStreamDisco.ItemArrived += new EventHandler<DiscoveryEventArgs<COMPortStream>>(this.comPortStreamDisco_ItemArrived);
            this._comPortStreamDisco.ItemRemoved += new EventHandler<DiscoveryEventArgs<COMPortStream>>(this.comPortStreamDisco_ItemRemoved);
            this._threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
        }

        /// <summary>
        /// This constructor takes its streams from a message stream discovery instead of watching
        /// COM ports; only here is _msgStreamDisco set.
        /// </summary>
        public OrcaDevInterfaceDiscovery(IDiscovery<ISCFBinaryMsgStream> msgStreamDisco)
        {
            this._opmHelper = new DiscoveryHelper<IOPMDeviceInterface, object>(opm => opm.ConnectionPathID);
            this._micHelper = new DiscoveryHelper<IMicroscopeDevInterface, object>(mic => mic.ConnectionPathID);
            this._portNameToDeviceMap = new AutoAddDictionary<string, List<object>>(() => new List<object>());
            this._orcaDevHostMap = new Dictionary<string, OrcaHandsetDevHost>();
            this._msgStreamDisco = msgStreamDisco;
            // As with the COM constructor, streams already known are added first, and later
            // changes arrive through the two handlers attached below.
            foreach (ISCFBinaryMsgStream stream in msgStreamDisco.GetAvailableItems())
            {
                this.AddMsgStream(stream);
            }
            msgStreamDisco.ItemArrived += new EventHandler45<ISCFBinaryMsgStream>(this.msgStreamDisco_ItemArrived);
            msgStreamDisco.ItemRemoved += new EventHandler45<ISCFBinaryMsgStream>(this.msgStreamDisco_ItemRemoved);
            this._threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
        }

        private void comPortStreamDisco_ItemArrived(object sender, DiscoveryEventArgs<COMPortStream> e)
        {
            this.AddByteStream(e.Item);
        }

        private void comPortStreamDisco_ItemRemoved(object sender, DiscoveryEventArgs<COMPortStream> e)
        {
            this.RemoveByteStream(e.Item);
        }

        /// <summary>
        /// Disposes the COM watcher, which is null when built from a message stream discovery, then
        /// every IDisposable in the per-port lists, hosts and interfaces alike, and empties the
        /// map. No removal events are raised here.
        /// </summary>
        public void Dispose()
        {
            if (this._comPortStreamDisco != null)
            {
                this._comPortStreamDisco.Dispose();
            }
            foreach (List<object> list in this._portNameToDeviceMap.Values)
            {
                foreach (IDisposable disposable in list.OfType<IDisposable>())
                {
                    disposable.Dispose();
                }
                list.Clear();
            }
            this._portNameToDeviceMap.Clear();
        }

        /// <summary>
        /// Injected discovery events carry the stream itself rather than a DiscoveryEventArgs
        /// wrapper.
        /// </summary>
        private void msgStreamDisco_ItemArrived(object sender, ISCFBinaryMsgStream e)
        {
            this.AddMsgStream(e);
        }

        private void msgStreamDisco_ItemRemoved(object sender, ISCFBinaryMsgStream e)
        {
            this.RemoveMsgStream(e);
        }

        /// <summary>
        /// Handles only the IsOPMConnected property, which AddMsgStream subscribes to for the BTM
        /// models. A change to true builds an OPM interface on the same stream and publishes it; a
        /// change to false takes the first OPM interface out of the port's list and out of
        /// _opmHelper.
        /// </summary>
        private void physicalDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsOPMConnected")
            {
                OrcaHandsetDevHost physicalDevice = (OrcaHandsetDevHost) sender;
                string cxnString = (string) physicalDevice.ConnectionPathID;
                // The stream is looked up by the host's ConnectionPathID among the streams added
                // by AddMsgStream, which both constructors use.
                ISCFBinaryMsgStream msgStream;
                this._msgStreamMap.TryGetValue(cxnString, out msgStream);
                if (physicalDevice.IsOPMConnected)
                {
                    Logger.Trace("Creating Orca OPM device interface...");
                    OrcaOPMDevInterface item = new OrcaOPMDevInterface(msgStream);
                    // The model text is the enum name with underscores turned into hyphens; for
                    // example, FVDi_2200 gives FVDi-2200.
                    item.SetModelInfo(physicalDevice.DeviceType.ToString().Replace('_', '-'));
                    this._portNameToDeviceMap[cxnString].Add(item);
                    this._opmHelper.AddItem(item);
                }
                else if (this._portNameToDeviceMap.ContainsKey(cxnString))
                {
                    IOPMDeviceInterface opmInterface = this._portNameToDeviceMap[cxnString].OfType<IOPMDeviceInterface>().FirstOrDefault<IOPMDeviceInterface>();
                    if (opmInterface != null)
                    {
                        this._portNameToDeviceMap[cxnString].Remove(opmInterface);
                    }
                    this._opmHelper.RemoveItem(opmInterface);
                }
            }
        }

        /// <summary>
        /// Byte streams carry no device type here, so removal goes straight to the string overload,
        /// whose ContainsKey check makes an unknown port a no-op.
        /// </summary>
        private void RemoveByteStream(IMessageStream<byte[]> byteStream)
        {
            this.RemoveMsgStream(byteStream.ConnectionString);
        }

        /// <summary>
        /// Skips the same five device types that AddMsgStream skips, so only streams that could
        /// have been added are looked up for removal.
        /// </summary>
        private void RemoveMsgStream(ISCFBinaryMsgStream msgStream)
        {
            switch (msgStream.DeviceType)
            {
                case SCFDeviceType.Unknown:
                case SCFDeviceType.Dolphin:
                case SCFDeviceType.Bufeo:
                case SCFDeviceType.Boto:
                case SCFDeviceType.Pacu:
                    break;

                default:
                    this.RemoveMsgStream(msgStream.ConnectionString);
                    break;
            }
        }

        /// <summary>
        /// Tears down everything kept for one port. SingleOrDefault expects at most one OPM,
        /// microscope and host object per list; two of one kind would throw
        /// InvalidOperationException.
        /// </summary>
        private void RemoveMsgStream(string portName)
        {
            Logger.Debug("Removing byte stream: " + portName);
            if (this._portNameToDeviceMap.ContainsKey(portName))
            {
                IOPMDeviceInterface opmInterface = this._portNameToDeviceMap[portName].OfType<IOPMDeviceInterface>().SingleOrDefault<IOPMDeviceInterface>();
                if (opmInterface != null)
                {
                    Logger.Trace("Removing Orca OPM device interface..");
                    this._opmHelper.RemoveItem(opmInterface);
                }
                // AddMsgStream adds a PCM or a BTM interface to a port, never both, so this single
                // microscope lookup finds whichever one was added.
                IMicroscopeDevInterface micInterface = this._portNameToDeviceMap[portName].OfType<IMicroscopeDevInterface>().SingleOrDefault<IMicroscopeDevInterface>();
                if (micInterface != null)
                {
                    Logger.Trace("Removing microscope device interface...");
                    this._micHelper.RemoveItem(micInterface);
                }
                OrcaHandsetDevHost devHost = this._portNameToDeviceMap[portName].OfType<OrcaHandsetDevHost>().SingleOrDefault<OrcaHandsetDevHost>();
                if (devHost != null)
                {
                    // The handler is detached before the removed event, so no OPM change is
                    // handled during teardown. Subscribers still receive a host that has not yet
                    // been disposed.
                    devHost.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.physicalDevice_PropertyChanged);
                    Logger.Trace("Removing Orca physical device host...");
                    this._orcaRemovedEvent(this, devHost);
                }
                // The maps are cleared before the host is disposed, so the host view's
                // GetAvailableItems no longer returns it.
                this._orcaDevHostMap.Remove(portName);
                this._msgStreamMap.Remove(portName);
                if (devHost != null)
                {
                    devHost.Dispose();
                }
                // The port's list is removed last, after the objects in it have been released.
                this._portNameToDeviceMap.Remove(portName);
            }
        }

        /// <summary>
        /// Runs the host's Wi-Fi update. A true result means UpdateWifi finished: errorCode 0 is
        /// success, any other value is logged, and the host is reset in both cases. A false result
        /// is treated as a timeout, and the host is disposed without a reset.
        /// </summary>
        private void RunWifiUpdate(OrcaHandsetDevHost devHost)
        {
            int errorCode;
            Logger.Debug("Running Wifi update...");
            if (devHost.UpdateWifi(out errorCode))
            {
                if (errorCode == 0)
                {
                    Logger.Debug("Wifi update successful.");
                }
                else
                {
                    Logger.Warn("Wifi update failed with error code {0}", new object[] { errorCode });
                }
                devHost.Reset();
            }
            else
            {
                Logger.Warn("Wifi update timed out! Disposing device.");
                devHost.Dispose();
            }
        }

        /// <summary>
        /// Wrapping a raw byte stream with SCFBinaryMsgStream.Get lets COM ports take the same path
        /// as injected message streams.
        /// </summary>
        private void AddByteStream(IMessageStream<byte[]> byteStream)
        {
            this.AddMsgStream(SCFBinaryMsgStream.Get(byteStream));
        }

        /// <summary>
        /// Builds and publishes everything for one stream. The host is entered in all three maps
        /// before the arrival event, so a subscriber calling TryFindHandset or GetAvailableItems
        /// already sees it. OPM, PCM and BTM interfaces are added to the helpers only after that
        /// event.
        /// </summary>
        private void AddMsgStream(ISCFBinaryMsgStream msgStream)
        {
            switch (msgStream.DeviceType)
            {
                case SCFDeviceType.Unknown:
                case SCFDeviceType.Dolphin:
                case SCFDeviceType.Bufeo:
                case SCFDeviceType.Boto:
                case SCFDeviceType.Pacu:
                    break;

                default:
                {
                    // This connection string is the key for all three maps and the value
                    // RemoveMsgStream later receives.
                    string connectionString = msgStream.ConnectionString;
                    Logger.Debug("Adding message stream: " + connectionString);
                    Logger.Trace("Creating Orca physical device host...");
                    OrcaDevInterface devInterface = new OrcaDevInterface(msgStream);
                    OrcaHandsetDevHost item = new OrcaHandsetDevHost(devInterface);
                    Logger.Trace("Orca device type = {0}", new object[] { item.DeviceType });
                    // Indexer assignment replaces an earlier host or stream for the same
                    // connection string in these two dictionaries, while the port list only grows.
                    this._orcaDevHostMap[connectionString] = item;
                    this._msgStreamMap[connectionString] = msgStream;
                    this._portNameToDeviceMap[connectionString].Add(item);
                    // Worked case: an OLP_82P sets hasOPM and hasPCM, so its port list ends with
                    // three objects (host, OPM and PCM) and both helpers gain an item. An HD4i
                    // sets no flag, so only the host is published.
                    bool hasOPM = false;
                    bool hasPCM = false;
                    bool hasBTM = false;
                    switch (item.DeviceType)
                    {
                        case OrcaDeviceType.HD4iP:
                            hasPCM = true;
                            break;

                        case OrcaDeviceType.OLP_82:
                            hasOPM = true;
                            break;

                        case OrcaDeviceType.OLP_82P:
                            hasOPM = hasPCM = true;
                            break;

                        // For these models the OPM comes and goes at run time, so it is tracked
                        // through PropertyChanged in physicalDevice_PropertyChanged; it is created
                        // here only if already connected.
                        case OrcaDeviceType.FVAi_2400:
                        case OrcaDeviceType.FVAi_2400_L:
                        case OrcaDeviceType.FVAi_2200:
                        case OrcaDeviceType.FVAi_2080:
                        case OrcaDeviceType.FVDi_2400:
                        case OrcaDeviceType.FVDi_2400_L:
                        case OrcaDeviceType.FVDi_2200:
                        case OrcaDeviceType.FVDi_2080:
                        case OrcaDeviceType.FiberChek:
                            hasBTM = true;
                            item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.physicalDevice_PropertyChanged);
                            if (item.IsOPMConnected)
                            {
                                hasOPM = true;
                            }
                            break;

                        case OrcaDeviceType.HD4i:
                            break;
                    }
                    Logger.Trace("Notifying arrival of Orca physical device host...");
                    this._orcaArrivedEvent(this, item);
                    if (hasOPM)
                    {
                        // While NeedsUpdate is true, the OPM and PCM interfaces are not created;
                        // the BTM interface below has no such check.
                        if (!item.NeedsUpdate)
                        {
                            Logger.Trace("Creating Orca OPM device interface...");
                            OrcaOPMDevInterface opmInterface = new OrcaOPMDevInterface(msgStream);
                            opmInterface.SetModelInfo(item.DeviceType.ToString().Replace('_', '-'));
                            opmInterface.SerialNumber = devInterface.SerialNumber;
                            this._portNameToDeviceMap[connectionString].Add(opmInterface);
                            this._opmHelper.AddItem(opmInterface);
                        }
                        else
                        {
                            Logger.Trace("Orca has OPM but in the middle of FW update.");
                        }
                    }
                    if (hasPCM)
                    {
                        if (!item.NeedsUpdate)
                        {
                            Logger.Trace("Creating Orca PCM device interface");
                            OrcaPCMDevInterface pcmInterface = new OrcaPCMDevInterface(msgStream);
                            pcmInterface.SetModelInfo(item.DeviceType.ToString().Replace('_', '-'));
                            this._portNameToDeviceMap[connectionString].Add(pcmInterface);
                            this._micHelper.AddItem(pcmInterface);
                        }
                        else
                        {
                            Logger.Trace("Orca has PCM but in the middle of FW update.");
                        }
                    }
                    if (hasBTM)
                    {
                        Logger.Trace("Creating Orca BTM device interface");
                        // Unlike the OPM and PCM constructors, the BTM constructor also takes the
                        // device type.
                        OrcaBTMDevInterface btmInterface = new OrcaBTMDevInterface(msgStream, item.DeviceType);
                        btmInterface.SetModelInfo(item.DeviceType.ToString().Replace('_', '-'));
                        this._portNameToDeviceMap[connectionString].Add(btmInterface);
                        this._micHelper.AddItem(btmInterface);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Searches every port's list by reference identity. On a match it returns that port's
        /// host, and it keeps searching if that port has no host. Returns null when devInt is in no
        /// list; passing a host itself returns that same host, since hosts are in their own port
        /// lists.
        /// </summary>
        public OrcaHandsetDevHost TryFindHandset(IDeviceInterface devInt)
        {
            OrcaHandsetDevHost host = null;
            foreach (string portName in this._portNameToDeviceMap.Keys)
            {
                List<object> devices = this._portNameToDeviceMap[portName];
                if (devices.FirstOrDefault<object>(o => object.ReferenceEquals(o, devInt)) != null)
                {
                    this._orcaDevHostMap.TryGetValue(portName, out host);
                    if (host != null)
                    {
                        break;
                    }
                }
            }
            return host;
        }

        /// <summary>
        /// The explicit interface members expose three views. OPM and microscope items and events
        /// come from the two helpers; host items and events come from _orcaDevHostMap and the two
        /// delegates.
        /// </summary>
        IEnumerable<IOPMDeviceInterface> IDiscovery<IOPMDeviceInterface>.GetAvailableItems()
        {
            return this._opmHelper.GetAvailableItems();
        }

        event EventHandler45<IOPMDeviceInterface> IDiscovery<IOPMDeviceInterface>.ItemArrived
        {
            add
            {
                this._opmHelper.ItemArrived += value;
            }
            remove
            {
                this._opmHelper.ItemArrived -= value;
            }
        }

        event EventHandler45<IOPMDeviceInterface> IDiscovery<IOPMDeviceInterface>.ItemRemoved
        {
            add
            {
                this._opmHelper.ItemRemoved += value;
            }
            remove
            {
                this._opmHelper.ItemRemoved -= value;
            }
        }

        IEnumerable<IMicroscopeDevInterface> IDiscovery<IMicroscopeDevInterface>.GetAvailableItems()
        {
            return this._micHelper.GetAvailableItems();
        }

        event EventHandler45<IMicroscopeDevInterface> IDiscovery<IMicroscopeDevInterface>.ItemArrived
        {
            add
            {
                this._micHelper.ItemArrived += value;
            }
            remove
            {
                this._micHelper.ItemArrived -= value;
            }
        }

        event EventHandler45<IMicroscopeDevInterface> IDiscovery<IMicroscopeDevInterface>.ItemRemoved
        {
            add
            {
                this._micHelper.ItemRemoved += value;
            }
            remove
            {
                this._micHelper.ItemRemoved -= value;
            }
        }

        /// <summary>
        /// ToArray returns a snapshot, so later arrivals or removals do not change what a caller is
        /// enumerating.
        /// </summary>
        IEnumerable<OrcaHandsetDevHost> IDiscovery<OrcaHandsetDevHost>.GetAvailableItems()
        {
            return this._orcaDevHostMap.Values.ToArray<OrcaHandsetDevHost>();
        }

        event EventHandler45<OrcaHandsetDevHost> IDiscovery<OrcaHandsetDevHost>.ItemArrived
        {
            add
            {
                this._orcaArrivedEvent += value;
            }
            remove
            {
                this._orcaArrivedEvent -= value;
            }
        }

        event EventHandler45<OrcaHandsetDevHost> IDiscovery<OrcaHandsetDevHost>.ItemRemoved
        {
            add
            {
                this._orcaRemovedEvent += value;
            }
            remove
            {
                this._orcaRemovedEvent -= value;
            }
        }
    }
}
