using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;

using InTheHand.Net.Sockets;

using EVTARA.FIT.Logging;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Unity;
using EVTARA.FIT.Devices;
using EVTARA.FIT.ENI;
using EVTARA.FIT.USBPowerMeter;
using EVTARA.FIT.SmartClassFiber;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Communication.Streams;
using EVTARA.FIT.Communication;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.ENI;
using EVTARA.FIT.FiberChek.Application.Firmware;
using EVTARA.FIT.FiberChek.Application.ORCA;
using EVTARA.FIT.FiberChek.Application.Devices;
using EVTARA.FIT.FiberChek.Automation;
using EVTARA.FIT.FiberChek.Diagnostics;
using EVTARA.FIT.FiberChek.NEW;
using EVTARA.FIT.FiberChek.NEW.Settings;
using EVTARA.FIT.FiberChek.Application.LocationService;
using EVTARA.FIT.FiberChek.Application.PACU;

using Microsoft.Practices.Unity;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Application.Workflow;
using EVTARA.FIT.Analytics;
using ResolveEventArgs = EVTARA.FIT.Applications.Unity.ResolveEventArgs;
using BluetoothStream = EVTARA.FIT.Communication.Streams.BluetoothStream;



namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// Owns start-up and the list of open shell windows. Each window gets its own child container
    /// of the application container, so device modules resolved for one window are not shared with
    /// another.
    /// </summary>
    public class ApplicationModel : IApplicationModel
    {
        #region Protected/Private Data Members

        private IUnityContainer _container = null;
        private ObservableCollection<IShellWindowModel> _windows = null;

        // commands
        private CATActionCommand<PropertyBag> _newWindowCmd = null;
        private CATActionCommand<string> _openFileCmd = null;
        private DeviceRegistry3 _deviceRegistry = null;
        private IFCProAppSettings _appSettings = null;
        private IThreadMarshaller _threadMarshaller = null;
        private ILogger Logger = null;
        private INotificationService _noteSvc = null;
        private SCFWAPManager _scfWAPMgr = null;
        private IRaisableEvent<SCFBinaryMsgStream> _unresponsiveDeviceEvent = null;
        private List<SCFBinaryMsgStream> _pendingUnresponsiveDeviceNotifications = null;
        private readonly object _pendingNotificationsLock = new object();

        private HardwareDiscovery2 _atmelDriverDisc = null;

        #endregion

        #region Constructor(s)

        public ApplicationModel(IUnityContainer container)
        {
            this._container = container;
            Logger = container.Resolve<ILoggerFactory>().CreateLogger("ApplicationModel");
            
            _windows = new ObservableCollection<IShellWindowModel>();
            Windows = new ReadOnlyObservableCollection<IShellWindowModel>(this._windows);
            _newWindowCmd = new CATActionCommand<PropertyBag>(this, "NewWindow", this.NewWindowImpl, Logger);
            _openFileCmd = new CATActionCommand<string>(this, "OpenFile", OpenFileImpl, Logger);
            _appSettings = container.Resolve<IFCProAppSettings>();
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            _noteSvc = _container.Resolve<INotificationService>();
            CATContainerExtension.BuildUpCompleted += OnObjectBuildUpCompleted;
        }

        private void OnObjectBuildUpCompleted(ResolveEventArgs args)
        {
            // Only instances whose type lives under the EVTARA.FIT namespace are
            // auto-registered. Each instance is added once per matching interface, so one object
            // can appear under several, for example IModule and IDisposable.
            if (args.BuilderContext.Existing != null && args.Container != null &&                 // got a valid new instance
                    args.BuilderContext.Existing.GetType().Namespace.StartsWith("EVTARA.FIT"))    // ... that's part of the FIT framework
            {
                //try to register each type that the instance implements that happens to be one of our special auto registration types
                object existingInstance = args.BuilderContext.Existing;
                IUnityContainer container1 = args.Container;
                AddInstanceHelper<ISetupProvider>(existingInstance, container1);
                AddInstanceHelper<IDeviceSetupCommandProvider>(existingInstance, container1);
                AddInstanceHelper<IWorkflow>(existingInstance, container1);
                AddInstanceHelper<IModule>(existingInstance, container1);
                AddInstanceHelper<IDisposable>(existingInstance, container1);
                AddInstanceHelper<IFileMenuItemProvider>(existingInstance, container1);
            }
        }

        /// <summary>
        /// Adds the instance only when it implements T. Non-matching objects are ignored rather
        /// than rejected.
        /// </summary>
        private static void AddInstanceHelper<T>(object obj, IUnityContainer container) where T : class
        {
            T tobj = obj as T;
            if (tobj != null)
                container.AddInstance<T>(tobj);
        }
       
        #endregion

        #region IApplicationModel Members

        public void Startup()
        {
            if (IsBootupComplete)
                return;

            Logger.Debug("Starting up application model...");
            // Names that no longer match a container registration are dropped silently by
            // FindTypesByName, so a stale setting doesn't stop start-up.
            var initialModules = FindTypesByName(_appSettings.RegistredDeviceModules);
            Logger.Debug("Initial modules from app settings: {0}", initialModules);

            // device registry
            _deviceRegistry = new DeviceRegistry3(initialModules);
            _deviceRegistry.NewDeviceModule += new EventHandler<DotNetCommons.EventArgs<Type>>(devReg_NewDeviceModule);
            _container.RegisterInstance<IModuleRegistry>(_deviceRegistry);

            // device events (a.k.a. discoveries)
            _unresponsiveDeviceEvent = _container.Resolve<IEventScope>().GetRaisableEvent<SCFBinaryMsgStream>(EventIDs.Application.UnresponsiveDeviceConnected);

            // The firmware catalog is registered before discoveries start. A device found at once,
            // such as a rebooted unit under the Atmel driver, can then find the catalog in the
            // container.
            LoadFirmwareCatalog();
            InitDeviceDiscoveries();

            // The mapping from device interface or host to module type. One interface may feed
            // several modules; ENI devices drive both the ENI and the inspection module.
            // Initialize runs only after all mappings and discoveries are in place.
            _deviceRegistry.RegisterType(typeof(IMicroscopeDevInterface), typeof(IInspectionModule));
            _deviceRegistry.RegisterType(typeof(IOPMDeviceInterface), typeof(IOPMModule));
            _deviceRegistry.RegisterType(typeof(OrcaHandsetDevHost), typeof(IOrcaModule));
            _deviceRegistry.RegisterType(typeof(ENIDeviceInterface), typeof(IENIModule));
            _deviceRegistry.RegisterType(typeof(ENIDeviceInterface), typeof(IInspectionModule));
            _deviceRegistry.RegisterType(typeof(IENIDeviceHost), typeof(IENIModule));
            _deviceRegistry.RegisterType(typeof(IENIDeviceHost), typeof(IInspectionModule));
            _deviceRegistry.RegisterType(typeof(PacuDeviceHost), typeof(IPacuModule));
            _deviceRegistry.Initialize();

            // Persists every module the registry already knows, so the next start can seed the
            // registry from settings by type name.
            foreach (Type moduleType in _deviceRegistry.AvailableModules)
            {
                RegisterNewDeviceModule(moduleType);
            }


            // loads the EnableLocationPulse setting from app.exe.config
            // and instantiates a LocationService singleton
            _container.Resolve<IPlatformLocationService>().Start();
            _container.Resolve<ILocationService>();

            // start first window
            bool startNewWindow = true;
            bool hideWindow = false;
            // StartupParams comes from the container, so it can be missing. Then one visible
            // window opens. OpenFile takes precedence over NoWindow: opening a file creates its
            // own window, so no extra blank window is made. HideWindow is still read in either
            // case.
            PropertyBag startupParams = Container.TryResolve<PropertyBag>("StartupParams");
            if (startupParams != null)
            {
                if (startupParams.HasProperty("OpenFile"))
                {
                    startNewWindow = false;
                    Logger.Debug("Starting up with a file to open. Path: \"{0}\"", startupParams.GetString("OpenFile"));
                    this._openFileCmd.ExecuteNow(startupParams.GetString("OpenFile"));
                }
                else
                    startNewWindow = !startupParams.GetBool("NoWindow");

                hideWindow = startupParams.GetBool("HideWindow");
            }

            if (startNewWindow)
            {
                PropertyBag windowParams = new PropertyBag();
                if (hideWindow)
                    windowParams.Set("HideWindow", true);

                this._newWindowCmd.ExecuteNow(windowParams);
            }

            // Set before BootupCompleted and before the queued replay. Anything raised from here
            // on goes straight through OnUnresponsiveDeviceConnected rather than into the pending
            // list.
            lock (_pendingNotificationsLock)
            {
                IsBootupComplete = true;
            }

            // boot up is complete - raise an event to let anyone know
            _container.Resolve<IEventScope>().GetRaisableEvent(EventIDs.Application.BootupCompleted).RaiseEvent(this);

            // if we caught any unresponsive devices early in the application bootstrap cycle, notify listeners now that they can handle such events
            if (_pendingUnresponsiveDeviceNotifications != null)
            {
                foreach (SCFBinaryMsgStream stream in _pendingUnresponsiveDeviceNotifications)
                    this._unresponsiveDeviceEvent.RaiseEvent(this, stream);

                _pendingUnresponsiveDeviceNotifications = null;
            }
        }

        private void InitDeviceDiscoveries()
        {
            // Since this is where we do initial instantiation of device discovery objects,
            // this is where we initialize some device comms stuff.
            if (FCProEnvironment.GetBool("DisableByteArrayPool"))
            {
                TCPDeviceStreamDiscovery.UseByteArrayPool = false;
                COMPortStreamDiscovery.UseByteArrayPool = false;
                ByteArrayPool.IsEnabled = false;
            }
            if (FCProEnvironment.GetBool("EnableFrameFlicker"))
            {
                SCFMessageProcessor.EnableFrameFlicker = true;
            }

            // Often there are COM port or TCP messages that we can glean some useful information from, even thought they
            // are not full fledged SCF binary messages. The purpose of the ByteStreamAggregator is to aggregate all various
            // byte streams (raw bytes, no protocol from here) from multiple hardware types into one place. Again, sometimes there
            // is useful stuff in here that we can use before it's fully authenticated as a SCF message.
            var byteAgg = new DiscoveryAggregator<IMessageStream<byte[]>>();
            // Similarly we take all streams that are protocol compliant with SCF streams and denote those to our SCFBinaryMsgStreams aggregator
            var hostAgg = new DiscoveryAggregator<ISCFBinaryMsgStream>();
            // Finally, we aggregate all of our known device interfaces, which is effectively all devices that support constant communications/monitoring.
            var devInterfaceAgg = new DiscoveryAggregator<IMicroscopeDevInterface>();
            var opmInterfaceAgg = new DiscoveryAggregator<IOPMDeviceInterface>();
            _container.RegisterInstance<IDiscovery<IMicroscopeDevInterface>>(devInterfaceAgg);
            _container.RegisterInstance<IDiscovery<IOPMDeviceInterface>>(opmInterfaceAgg);

            // Put the Microscope device discovery into the module registry
            _deviceRegistry.AddDiscovery<IMicroscopeDevInterface>(devInterfaceAgg);

            _container.RegisterInstance<IDiscovery<IMessageStream<byte[]>>>("ByteStreamAggregator", byteAgg);

            // Only USB serial ports whose hardware ID is in these families are opened as COM
            // streams. The filter is built from this list before any COM discovery uses it.
            List<HardwareID> usbCOMPortHWID = new List<HardwareID>();
            usbCOMPortHWID.AddRange(HardwareIDs.Dolphin);
            usbCOMPortHWID.AddRange(HardwareIDs.Orca);
            usbCOMPortHWID.AddRange(HardwareIDs.Sturgeon);
            usbCOMPortHWID.AddRange(HardwareIDs.Pacu);
            usbCOMPortHWID.AddRange(HardwareIDs.Tantor);
            usbCOMPortHWID.AddRange(HardwareIDs.Sidewinder);
            usbCOMPortHWID.AddRange(HardwareIDs.Viper);
            UsbCOMPortFilter usbCOMPortFilter = new UsbCOMPortFilter(new USBCOMPortDiscovery(usbCOMPortHWID));

            var masterDeviceFilter = new DeviceFilter {UsbCOMPorts = usbCOMPortFilter};
            // On internal machines the master filter is switched on and seeded from a JSON file.
            // Elsewhere it stays in its default state. Initialize on the COM filter follows
            // registration so the container already holds the filter.
            if (FCProAppInfo.IsInternalMachine)
            {
                masterDeviceFilter.IsEnabled = true;
                masterDeviceFilter.ApplyFilterFromPath("InitialDeviceFilter.json");
            }
            _container.RegisterInstance("MasterDeviceFilter", masterDeviceFilter);
            usbCOMPortFilter.Initialize();

            var comPortStreamDisco = new COMPortStreamDiscovery(usbCOMPortFilter);
            byteAgg.AddDiscovery(comPortStreamDisco);

            var hidStreamDisco = new HIDByteStreamDiscovery(OPMHardwareIDs.All, OPMByteStreamFactory);
            byteAgg.AddDiscovery(hidStreamDisco);

            // A null filter leaves WifiIPAddressWatcher with its own default. The environment
            // switch replaces it with one that accepts every address.
            Func<IPAddress, bool> ipAddressFilter = null;
            if (FCProEnvironment.GetBool("DisableIPAddressFilter"))
                ipAddressFilter = ip => true;

            var ipWatcher = new WifiIPAddressWatcher(ipAddressFilter);
            // One listener per device family on its own TCP port: 5003 Dolphin, 5002 Tantor, 5006
            // TantorHD. Each uses SCF framing with 4096-byte buffers. They are added as
            // IDisposable so container disposal closes them.
            var dolphinTcpDisco = new TCPDeviceStreamDiscovery(5003, ipWatcher, DeviceFamily.Dolphin, "SCF", 4096, 4096, false);
            var tantorTcpDisco = new TCPDeviceStreamDiscovery(5002, ipWatcher, DeviceFamily.Tantor, "SCF", 4096, 4096, false);
            var tantorHDTcpDisco = new TCPDeviceStreamDiscovery(5006, ipWatcher, DeviceFamily.TantorHD, "SCF", 4096, 4096, false);
            _container.AddInstance<IDisposable>(dolphinTcpDisco);
            _container.AddInstance<IDisposable>(tantorTcpDisco);
            _container.AddInstance<IDisposable>(tantorHDTcpDisco);
            byteAgg.AddDiscovery(dolphinTcpDisco);
            byteAgg.AddDiscovery(tantorTcpDisco);
            byteAgg.AddDiscovery(tantorHDTcpDisco);

            var btDisco = new BluetoothDiscovery(new int[] { 8388884 }, BTStreamFactory);
            byteAgg.AddDiscovery(btDisco);
            _container.RegisterInstance<IBluetoothDiscovery>(btDisco);

            _scfWAPMgr = new SCFWAPManager(_appSettings.PairedTantorWAPs);
            // Any change to the auto-connect SSIDs rewrites the whole paired list in settings,
            // keeping the two in step.
            _scfWAPMgr.AutoConnectSSIDs.CollectionChanged += autoConnectTantors_CollectionChanged;
            _container.RegisterInstance(_scfWAPMgr);

            // Raw byte streams are promoted to SCF protocol streams here. Streams that connect but
            // don't answer are reported through the callback instead of being published.
            var scfProtocolStreams = new SCFBinaryMsgStreamDiscovery(byteAgg, scfBinMsgStreamDisco_UnresponsiveDeviceConnected, true);
            hostAgg.AddDiscovery(scfProtocolStreams);
            // SCF Protocol streams filtered by device family
            var dolphinCompositeStreams = new SCFCompositeStreamDiscovery(scfProtocolStreams, DeviceFamily.Dolphin);
            var tantorCompositeStreams = new SCFCompositeStreamDiscovery(scfProtocolStreams, DeviceFamily.Tantor);
            var tantorHDCompositeStreams = new SCFCompositeStreamDiscovery(scfProtocolStreams, DeviceFamily.TantorHD);
            hostAgg.AddDiscovery(dolphinCompositeStreams);
            hostAgg.AddDiscovery(tantorCompositeStreams);
            hostAgg.AddDiscovery(tantorHDCompositeStreams);

            var pacuDisco = new PacuDevHostDiscovery(dolphinCompositeStreams, ipWatcher, 4096, false);
            _container.RegisterInstance<IDiscovery<PacuDeviceHost>>(pacuDisco);
            _deviceRegistry.AddDiscovery<PacuDeviceHost>(pacuDisco);
            // The Pacu discovery also feeds raw byte streams back into byteAgg, which is why it is
            // cast to the byte stream discovery interface.
            byteAgg.AddDiscovery((IDiscovery<IMessageStream<byte[]>>)pacuDisco);

            // Device Host specificly instantiates hosts from each type of composite stream type
            // A plain Dolphin stream is claimed by its composite, so only the composite makes a microscope.
            var dolphinDevDisco = new DolphinDevInterfaceDiscovery(new DiscoveryFilter<ISCFBinaryMsgStream>(
                hostAgg, s => s is SCFCompositeStream || s.DeviceFamily != DeviceFamily.Dolphin));
            devInterfaceAgg.AddDiscovery(dolphinDevDisco);
            // Non-composite Tantor and TantorHD streams are kept away from the Orca discovery.
            // Only their composite form may produce a handset host.
            var orcaDevDisco = new OrcaDevInterfaceDiscovery(new DiscoveryFilter<ISCFBinaryMsgStream>(
                hostAgg,
                IsNotSingleTantorStream));
            devInterfaceAgg.AddDiscovery(orcaDevDisco);
            opmInterfaceAgg.AddDiscovery(orcaDevDisco);
            _container.RegisterInstance<IOrcaHandsetDevHostDiscovery>(orcaDevDisco);

            _deviceRegistry.AddDiscovery<OrcaHandsetDevHost>(orcaDevDisco);
            _deviceRegistry.AddDiscovery<IOPMDeviceInterface>(orcaDevDisco);

            var powerChekCompositeStreamDisco = new PowerChekCompositeStreamDiscovery(byteAgg);
            var pckDisco = new PCKDeviceInterfaceDiscovery(powerChekCompositeStreamDisco);
            var minnowDisco = new MinnowDeviceInterfaceDiscovery2(byteAgg);

            opmInterfaceAgg.AddDiscovery(pckDisco);
            opmInterfaceAgg.AddDiscovery(minnowDisco);

            _container.RegisterInstance(powerChekCompositeStreamDisco);
            _deviceRegistry.AddDiscovery<IOPMDeviceInterface>(pckDisco);
            _deviceRegistry.AddDiscovery<IOPMDeviceInterface>(minnowDisco);

            var enDisco = _container.Resolve<IENIDeviceHostDiscovery2>();
            _deviceRegistry.AddDiscovery<IENIDeviceHost>(enDisco);

            // it's generally not preferential to use components from View layer in lower level areas within Model...
            // but we need some way to push the firmware update when our devices reboot into the
            // ATMEL driver discovery.  hook into that discovery here.
            _atmelDriverDisc = new HardwareDiscovery2(new List<HardwareID>() { new HardwareID(1003, 12269) });
            _atmelDriverDisc.ItemArrived += atmelDriverDisc_ItemArrived;
        }

        private void atmelDriverDisc_ItemArrived(object sender, HardwareDiscoveryInfo e)
        {
            // we can't have this run on the discovery thread because it will deadlock.  needs to be async
            ThreadPool.QueueUserWorkItem((o) => { OPMFirmwareUpdater.ReflashPowerChek(); });
        }

        private BluetoothStream BTStreamFactory(BluetoothDeviceInfo bdi)
        {
            // Bluetooth names starting with "PowerChek" get a PowerChek stream. Every other device
            // is treated as an SCF Tantor with a 1024-byte buffer, tagged with the first Tantor
            // hardware ID.
            if (bdi.DeviceName != null && bdi.DeviceName.StartsWith("PowerChek"))
                return new PowerChekBTStream2(bdi);

            return new BluetoothStream(bdi, 1024)
            {
                Properties =
                {
                    { "HardwareID", HardwareIDs.Tantor[0] },
                    { "DeviceFamily", DeviceFamily.Tantor },
                    { "StreamFormat", "SCF" },
                }
            };
        }

        private static HIDByteStream OPMByteStreamFactory(HIDConnectionInfo info)
        {
            string streamFormat = null;
            DeviceFamily family;
            // HID devices listed as Minnow use the Minnow format. Any other HID ID passed in is
            // treated as PowerChek.
            if (OPMHardwareIDs.Minnow.Contains(info.HardwareID))
            {
                streamFormat = "Minnow";
                family = DeviceFamily.Minnow;
            }
            else
            {
                streamFormat = "PowerChek";
                family = DeviceFamily.PowerChek;
            }

            return new HIDByteStream(info.HIDPath, family, streamFormat);
        }

        private static bool IsTantorBTStream(IMessageStream<byte[]> stream)
        {
            var btStream = stream as BluetoothStream;
            if (btStream != null && btStream.DeviceInfo != null && btStream.DeviceInfo.DeviceName != null)
                return btStream.DeviceInfo.DeviceName.StartsWith("FiberChek");

            return false;
        }

        private static bool IsNotSingleTantorStream(ISCFBinaryMsgStream stream)
        {
            if (stream.DeviceFamily == DeviceFamily.Tantor || stream.DeviceFamily == DeviceFamily.TantorHD)
            {
                if (!(stream is SCFCompositeStream))
                    return false;
            }
            return true;
        }

        private void scfBinMsgStreamDisco_UnresponsiveDeviceConnected(object sender, SCFBinaryMsgStream stream)
        {
            OnUnresponsiveDeviceConnected(stream);
        }

        private void OnUnresponsiveDeviceConnected(SCFBinaryMsgStream stream)
        {
            // Devices can report as unresponsive while discoveries are already running but before
            // Startup has raised BootupCompleted. Those streams are queued here and raised after
            // boot, so early listeners don't miss them. If this ran without the flag check, the
            // event could fire before handlers exist.
            lock (_pendingNotificationsLock)
            {
                if (!IsBootupComplete)
                {
                    if (_pendingUnresponsiveDeviceNotifications == null)
                        _pendingUnresponsiveDeviceNotifications = new List<SCFBinaryMsgStream>();

                    _pendingUnresponsiveDeviceNotifications.Add(stream);
                    return;
                }
            }

            _unresponsiveDeviceEvent.RaiseEvent(this, stream);
        }

        private void autoConnectTantors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _appSettings.PairedTantorWAPs.Clear();
            _appSettings.PairedTantorWAPs.AddRange(_scfWAPMgr.AutoConnectSSIDs);
        }

        private void devReg_NewDeviceModule(object sender, DotNetCommons.EventArgs<Type> e)
        {
            // Module registration and per-window resolution run on the marshaller's thread. Calls
            // from a discovery thread re-post themselves asynchronously and return, so the caller
            // never blocks on the UI.
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.InvokeAsync(new EventHandler<DotNetCommons.EventArgs<Type>>(devReg_NewDeviceModule), sender, e);
                return;
            }

            Logger.Debug("DeviceRegistry detected a new device module of type " + e.Item.FullName);
            RegisterNewDeviceModule(e.Item);

            // Windows already open resolve the new module in their own child container. Windows
            // opened later get it from the AvailableModules loop.
            foreach (var windowModel in _windows)
                windowModel.Container.Resolve(e.Item);
        }

        private void RegisterNewDeviceModule(Type moduleType)
        {
            var persistAttrib = Attribute.GetCustomAttribute(moduleType, typeof(PersistentRegistrationAttribute), true);
            // Only modules marked PersistentRegistration are remembered in settings. Duplicates
            // are skipped, so the list holds each full type name at most once.
            if (persistAttrib == null)
                return; // this module doesn't support inclusion in the app setting

            var typeName = moduleType.FullName;
            if (!this._appSettings.RegistredDeviceModules.Contains(typeName))
                this._appSettings.RegistredDeviceModules.Add(typeName);
        }

        private IEnumerable<Type> FindTypesByName(IEnumerable<string> typeNames)
        {
            var types = new List<Type>();
            foreach (var typeName in typeNames)
            {
                var type = FindTypeByName(typeName);
                if (type != null)
                    types.Add(type);
            }
            return types;
        }

        private Type FindTypeByName(string name)
        {
            // Looks the name up among container registrations, not loaded assemblies. A type that
            // is not registered in the container yields null.
            return (from r in this.Container.Registrations where r.RegisteredType.FullName == name select r.RegisteredType).FirstOrDefault();
        }

        private void LoadFirmwareCatalog()
        {
            FirmwareCatalogManager fwCatMgr = new FirmwareCatalogManager();
            fwCatMgr.Initialize();
            _container.RegisterInstance<IFirmwareCatalogManager>(fwCatMgr);
            _container.RegisterInstance<IFirmwareCatalog>(fwCatMgr.MasterCatalog);
        }

        public IUnityContainer Container
        {
            get { return _container; }
        }

        public bool IsBootupComplete { get; private set; }
        
        public bool IsShutdown { get; private set; }
        
        public void Shutdown()
        {
            if (IsShutdown)
                return;


            IsShutdown = true;
        }

        public ReadOnlyObservableCollection<IShellWindowModel> Windows { get; private set; }

        public ICATCommand<PropertyBag> NewWindow { get { return _newWindowCmd; } }
        public ICATCommand<string> OpenFile { get { return _openFileCmd; } }

        #endregion

        private void NewWindowImpl(PropertyBag startupParams)
        {
            Logger.Debug("");
            IUnityContainer childContainer = this.Container.CreateChildContainer();

            // A null parameter bag is replaced with an empty one. GoLive is always forced on, even
            // over a caller's value, and the bag is shared with the new window through its child
            // container.
            if (startupParams == null)
                startupParams = new PropertyBag();
            startupParams.Set("GoLive", true);

            childContainer.RegisterInstance<PropertyBag>("StartupParams", startupParams);
            IShellWindowModel windowModel = childContainer.Resolve<IShellWindowModel>();

            _windows.Add(windowModel);

            // now instantiate all device module containers for this new window.  since it's a child
            // container, we don't need to worry about making sure we're sharing the same instance
            // for our device modules per protocol/view layer stuff
            foreach (var moduleType in _deviceRegistry.AvailableModules)
            {
                // Only modules registered in the window's container are resolved. Resolving
                // creates the per-window instances before Load runs.
                if (childContainer.IsRegistered(moduleType))
                    childContainer.Resolve(moduleType);
            }

            windowModel.Load();
        }

        private void OpenFileImpl(string filePath)
        {
            Logger.Debug("");
            // The busy indicator is shown only when other windows already exist. During start-up
            // with a file, the list is empty and nothing is posted.
            bool worksInParallelToOtherWindows = _windows.Count != 0;
            BusyItem busyItem = null;
            if (worksInParallelToOtherWindows)      // if we are opening a new window, post a busy item for better visual feedback
                busyItem = _noteSvc.PostBusyItem("ApplicationModel.OpenFile", (string)null);

            IUnityContainer childContainer = this.Container.CreateChildContainer();
            PropertyBag startupParams = new PropertyBag();
            startupParams.Set("OpenFile", filePath);

            childContainer.RegisterInstance<PropertyBag>("StartupParams", startupParams);
            IShellWindowModel windowModel = childContainer.Resolve<IShellWindowModel>();
            _windows.Add(windowModel);

            // now instantiate all device module containers for this new window.  since it's a child
            // container, we don't need to worry about making sure we're sharing the same instance
            // for our device modules per protocol/view layer stuff
            foreach (var moduleType in _deviceRegistry.AvailableModules)
            {
                if (childContainer.IsRegistered(moduleType))
                    childContainer.Resolve(moduleType);
            }

            // if there hardware but no inspection module, ensure that it instantiates
            // note - this means that if we recognize some type of compatible hardware, but inspection module
            // does not care about connecting to that module, it will still force into existance...
            // which might be annoying to the user.  however, we have a fixed name for our tabs in this phase.
            if (!_deviceRegistry.AvailableModules.Contains(typeof(IInspectionModule)))
            {
                childContainer.Resolve<IInspectionModule>();
            }

            windowModel.Load();

            // Dismissed only after Load returns. An exception from Load would leave the busy item
            // posted.
            if (busyItem != null)
                busyItem.Dismiss();     // image opened for viewing purposes
        }

        internal void OnWindowClosed(IShellWindowModel window)
        {
            // Called by the shell when a window closes. Removing it stops new device modules being
            // resolved into that window's container.
            _windows.Remove(window);
        }
    }
}
