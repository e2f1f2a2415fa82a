/*
 * Tracks handset devices reported by discovery, wraps each one in a device object keyed by its
 * connection path ID, and links it with power-meter and microscope objects that report the same
 * connection path. Discovery events are first moved onto the thread marshaller's thread, then
 * applied under one lock to the physical map, the logical map and the observable list the UI binds
 * to. Device resets and multi-stage firmware updates share a set of flags and a wait handle with
 * the arrival and removal handlers. While those flags are set, the events the device raises as it
 * restarts are absorbed or used to wake the waiting caller, instead of adding or removing entries.
 * Display names are recomputed after every add or remove, and commands let the UI select a device
 * or ask for its setup window.
 */
namespace EVTARA.FIT.FiberChek.Application.ORCA
{
    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.DotNetCommons.Collections;
    using EVTARA.FIT.DotNetCommons.Threading;
    using EVTARA.FIT.Logging;
    using EVTARA.FIT.FiberChek.Automation;
    using EVTARA.FIT.USBPowerMeter;
    using EVTARA.FIT.Applications;
    using EVTARA.FIT.Applications.Events;
    using EVTARA.FIT.Applications.Commanding;
    using EVTARA.FIT.Communication.Discovery;
    using EVTARA.FIT.FiberChek.Application.Devices;
    using EVTARA.FIT.FiberChek.Application.OPM;
    using EVTARA.FIT.FiberChek.Microscopes;
    using EVTARA.FIT.SmartClassFiber;
    using EVTARA.FIT.SmartClassFiber.Firmware;
    using Microsoft.Practices.Unity;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Holds one device object per connected handset, plus the logical power-meter and microscope
    /// objects found at the same connection path, and exposes commands for selection and setup.
    /// </summary>
    public class OrcaDeviceManager : IOrcaDeviceManager, IOrcaDeviceMap, IDeviceSetupCommandProvider, IDisposable
    {
        ObservableProperty<IOrcaDevice> _selectedDeviceProp;
        CATActionCommand<IOrcaDevice> _setSelectedDeviceCmd;
        CATActionCommand<IOrcaDevice> _setupDeviceCmd;
        ObservableCollection<IOrcaDevice> _availableDevices;
        Dictionary<object, string> _deviceBaseNameMap;     // maps connectionPathID to base name of device (without duplicate numbers appended)

        /// <summary>
        /// Key is the connection path ID; an entry exists from a handset's arrival until its
        /// removal or a forced removal.
        /// </summary>
        Dictionary<object, OrcaDevice> _physicalDeviceMap;
        /// <summary>
        /// Indexed without a ContainsKey check when a logical device arrives, so the factory given
        /// in the constructor supplies an empty list for a new key.
        /// </summary>
        AutoAddDictionary<object, IList<object>> _logicalDeviceMap;     // maps connectionPathIDs to logical devices

        IOrcaHandsetDevHostDiscovery _orcaDiscovery;
        IDiscovery<EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice> _opmDisco;
        IMicroscopeDeviceDiscovery _micDisco;
        IUnityContainer _container;
        IRaisableEvent<DeviceSetup> _deviceSetupEvent;
        IThreadMarshaller _threadMarshaller;
        object _lock;

        static ILogger Logger;

        /// <summary>
        /// Reset state is shared with the arrival and removal handlers: a reset method sets the
        /// flags and serial number, then blocks on this handle until the arrival handler signals
        /// that the device with _resettingSerNo is back.
        /// </summary>
        PseudoWaitHandle _resetWaitHandle;
        string _resettingSerNo;
        OrcaHandsetDevHost _resettingDevHost;
        /// <summary>
        /// Low-level mode suppresses both removal and new-entry creation and hands back the
        /// re-arrived host; high-level mode lets the normal remove and add run and signals only
        /// after the new entry exists.
        /// </summary>
        bool _lowLevelResetting;
        bool _highLevelResetting;
        /// <summary>
        /// While set for _updatingFirmwareSerNo, a removal of that device only raises
        /// _unexpectedRemoval, which UpdateFirmware later turns into ApplicationStartFailure plus a
        /// forced removal.
        /// </summary>
        bool _updatingFirmware;
        bool _unexpectedRemoval;
        string _updatingFirmwareSerNo;

        bool disposed;


        #region Constructor/etc.

        public OrcaDeviceManager(IOrcaHandsetDevHostDiscovery deviceDiscovery, IDiscovery<EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice> opmDisco, IMicroscopeDeviceDiscovery micDisco, IUnityContainer container, IEventScope eventScope)
        {
            // The static logger is created once, from the container of the first instance
            // constructed.
            if (Logger == null)
                Logger = container.Resolve<ILoggerFactory>().CreateLogger(GetType().Name);

            // Save references / allocate structures
            _container = container;
            _orcaDiscovery = deviceDiscovery;
            _availableDevices = new ObservableCollection<IOrcaDevice>();
            // Consumers get a read-only live view; all changes go through _availableDevices.
            AvailableDevices = new ReadOnlyObservableCollection<IOrcaDevice>(_availableDevices);
            _physicalDeviceMap = new Dictionary<object, OrcaDevice>();
            _deviceBaseNameMap = new Dictionary<object, string>();
            _logicalDeviceMap = new AutoAddDictionary<object, IList<object>>(() => new List<object>());
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            _lock = new object();

            // Create actions
            _selectedDeviceProp = new ObservableProperty<IOrcaDevice>(this, "SelectedDevice", delegate { });
            _setSelectedDeviceCmd = new CATActionCommand<IOrcaDevice>(this, "SetSelectedDevice", SetSelectedDeviceImpl);
            _setupDeviceCmd = new CATActionCommand<IOrcaDevice>(this, "SetupDevice", SetupDeviceImpl);

            // Attach event handlers
            foreach (var devHost in deviceDiscovery.GetAvailableItems())
            {
                // Items already present are processed before subscribing, on the constructor's
                // thread, so devices found before construction still get entries.
                OnDeviceArrived(devHost);
            }
            deviceDiscovery.ItemArrived += orcaDisc_DeviceArrived;
            deviceDiscovery.ItemRemoved += orcaDisc_DeviceRemoved;

            // Get OPM discovery
            _opmDisco = opmDisco;
            foreach (var opm in opmDisco.GetAvailableItems())
            {
                OnOPMArrived(opm);
            }
            opmDisco.ItemArrived += opmDisc_ItemArrived;
            opmDisco.ItemRemoved += opmDisc_ItemRemoved;

            // Get microscope discovery
            _micDisco = micDisco;
            foreach (var mic in micDisco.GetAvailableItems())
            {
                OnMicroscopeArrived(mic);
            }
            micDisco.ItemArrived += micDisc_ItemArrived;
            micDisco.ItemRemoved += micDisc_ItemRemoved;

            // Raise DeviceSetup window request when DeviceSetupCmd executed
            _deviceSetupEvent = eventScope.Register<DeviceSetup>(GetType(), EventIDs.Window.DeviceSetupOpened);
        }

        void orcaDisc_DeviceArrived(object sender, OrcaHandsetDevHost e)
        {
            // Each discovery handler follows the same pattern: when called off the marshaller's
            // thread it re-invokes itself there. As a result the On* methods, and the bound
            // collection they change, always run on that thread.
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.Invoke(new EventHandler<OrcaHandsetDevHost>(this.orcaDisc_DeviceArrived), sender, e);
            }
            else
            {
                OnDeviceArrived(e);
            }
        }

        void orcaDisc_DeviceRemoved(object sender, OrcaHandsetDevHost e)
        {
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.Invoke(new EventHandler<OrcaHandsetDevHost>(this.orcaDisc_DeviceRemoved), sender, e);
            }
            else
            {
                OnDeviceRemoved(e);
            }
        }

        void opmDisc_ItemArrived(object sender, EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice e)
        {
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.Invoke(new EventHandler<EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice>(this.opmDisc_ItemArrived), sender, e);
            }
            else
            {
                OnOPMArrived(e);
            }
        }

        void opmDisc_ItemRemoved(object sender, EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice e)
        {
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.Invoke(new EventHandler<EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice>(this.opmDisc_ItemRemoved), sender, e);
            }
            else
            {
                OnOPMRemoved(e);
            }
        }

        void micDisc_ItemArrived(object sender, IMicroscope e)
        {
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.Invoke(new EventHandler<IMicroscope>(this.micDisc_ItemArrived), sender, e);
            }
            else
            {
                OnMicroscopeArrived(e);
            }
        }

        void micDisc_ItemRemoved(object sender, IMicroscope e)
        {
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.Invoke(new EventHandler<IMicroscope>(this.micDisc_ItemRemoved), sender, e);
            }
            else
            {
                OnMicroscopeRemoved(e);
            }
        }
        #endregion


        #region OrcaDeviceManager Handler Methods

        void OnDeviceArrived(OrcaHandsetDevHost devHost)
        {
            Logger.Debug("OrcaHandsetDevHost Arrived");
            lock (_lock)
            {
                var connID = devHost.ConnectionPathID;
                var serNo = devHost.SerialNumber;

                // During a low-level reset the re-arrived host is only stored and the waiter
                // woken. No new entry is created, so the existing device object survives and its
                // caller swaps in the new host.
                if (_lowLevelResetting && _resettingSerNo != null && _resettingSerNo == devHost.SerialNumber)
                {
                    _resettingDevHost = devHost;
                    _resetWaitHandle.Set();
                    return;
                }

                // A second arrival at a connection path already in the map is ignored.
                if (!_physicalDeviceMap.ContainsKey(connID))
                {
                    OrcaDevice newDevice = _container.Resolve<OrcaDevice>(new DependencyOverride<OrcaHandsetDevHost>(devHost));
                    _physicalDeviceMap.Add(connID, newDevice);

                    // Logical devices that arrived before their handset are attached now; only the
                    // first power meter and the first SCFMicroscope in the list are used.
                    if (_logicalDeviceMap.ContainsKey(connID))
                    {
                        var logOpm = _logicalDeviceMap[connID].OfType<EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice>().FirstOrDefault();
                        var logMic = _logicalDeviceMap[connID].OfType<SCFMicroscope>().FirstOrDefault();

                        if (logOpm != null)
                            newDevice.LogicalOPM = logOpm;

                        if (logMic != null)
                            newDevice.LogicalPCM = logMic;
                    }

                    this._availableDevices.Add(newDevice);        // Adding to collection will fix the MenuItem display names

                    // The name read just after adding is kept as the base, so FixDuplicateNames
                    // always starts from it rather than from an already adjusted name.
                    _deviceBaseNameMap[connID] = newDevice.DisplayName;
                    FixDuplicateNames();

                    // Need to kick off an import if the app is running.
                    if (_container.IsRegistered<IOrcaImportWorkflow>())
                    {
                        // The resolved workflow instance is not stored here.
                        _container.Resolve<IOrcaImportWorkflow>(new DependencyOverride<IOrcaDeviceManager>(this));
                    }

                    // For a high-level reset the waiter is signalled only after the new entry has
                    // been added, so the caller sees the fresh device when it wakes.
                    if (_highLevelResetting && _resettingSerNo != null && _resettingSerNo == devHost.SerialNumber)
                    {
                        _resetWaitHandle.Set();
                    }
                }
            }
        }

        void OnDeviceRemoved(OrcaHandsetDevHost devHost)
        {
            lock (_lock)
            {
                var serNo = devHost.SerialNumber;
                // Removal during a low-level reset is ignored so the entry and its device object
                // are kept for the re-arrived host.
                if (_lowLevelResetting && _resettingSerNo == serNo)
                {
                    return;
                }

                if (_updatingFirmware && _updatingFirmwareSerNo == serNo)
                {
                    _unexpectedRemoval = true;
                    return;
                }

                // Won't be in map if it's OEM
                if (_physicalDeviceMap.ContainsKey(devHost.ConnectionPathID))
                {
                    IOrcaDevice removing = _physicalDeviceMap[devHost.ConnectionPathID];
                    _physicalDeviceMap.Remove(devHost.ConnectionPathID);

                    this._availableDevices.Remove(removing);        // Adding/removing from collection will fix the MenuItem display names
                    FixDuplicateNames();
                }
            }
        }

        /// <summary>
        /// Resets the device and blocks until the arrival handler reports the same serial number
        /// again. Through the ref parameter it returns the new host, or null with false on timeout.
        /// The flags are set before Reset so that events raised during the restart are recognised,
        /// and they are cleared on both outcomes.
        /// </summary>
        bool LowLevelResetDevice(ref OrcaHandsetDevHost device)
        {
            bool success = true;

            // Set up for wait
            _lowLevelResetting = true;
            _resettingDevHost = device;
            _resettingSerNo = device.SerialNumber;
            _resetWaitHandle = new PseudoWaitHandle();

            // Reset
            _resettingDevHost.Reset();
            // 15000 is passed as the timeout; the handle is signalled from OnDeviceArrived.
            if (_resetWaitHandle.WaitOne(15000))
            {
                device = _resettingDevHost;
            }
            else
            {
                device = null;
                success = false;
            }

            // Restore
            _resettingDevHost = null;
            _resettingSerNo = null;
            _lowLevelResetting = false;

            return success;
        }

        /// <summary>
        /// Unlike the low-level reset, the removal is not suppressed, so the old entry is removed
        /// and a new device object is created when the device comes back.
        /// </summary>
        void HighLevelResetDevice(OrcaHandsetDevHost device)
        {
            // Set up for wait
            _highLevelResetting = true;
            _resettingSerNo = device.SerialNumber;
            _resetWaitHandle = new PseudoWaitHandle();

            // Reset
            device.Reset();
            _resetWaitHandle.WaitOne(30000);        // If timeout we just report back to the caller that it was successful and they can/should deal with it

            _resettingSerNo = null;
            _highLevelResetting = false;
        }

        /// <summary>
        /// Only OrcaDevice instances are reset; any other implementation returns at once. The
        /// caller is blocked until the device re-arrives or the wait times out.
        /// </summary>
        public void ResetDevice(IOrcaDevice device)
        {
            var dev = device as OrcaDevice;
            if (dev != null)
            {
                HighLevelResetDevice(dev.DevHost);
            }
        }

        /// <summary>
        /// Removes an entry without the reset or update checks of OnDeviceRemoved. UpdateFirmware
        /// queues it through InvokeAsync so that it runs on the marshaller's thread.
        /// </summary>
        void ForceRemoveDevice(string connectionPathID)
        {
            // Won't be in map if it's OEM
            if (_physicalDeviceMap.ContainsKey(connectionPathID))
            {
                IOrcaDevice removing = _physicalDeviceMap[connectionPathID];
                _physicalDeviceMap.Remove(connectionPathID);

                this._availableDevices.Remove(removing);        // Adding/removing from collection will fix the MenuItem display names
                FixDuplicateNames();
            }
        }

        /// <summary>
        /// Runs part 1, an optional reset for older firmware, part 2 with the language packs,
        /// configuration, and an optional V2 power-meter step. The return value names the first
        /// stage that failed. A family mismatch throws before any update flag is set.
        /// </summary>
        public FirmwareResult UpdateFirmware(IOrcaDevice device, Action<double> fractionCompleteCallback, ISCFFirmwarePackage firmwarePackage, IEnumerable<CultureInfo> selectedLanguages)
        {
            ISCFFirmwarePackage fwPackage = firmwarePackage as ISCFFirmwarePackage;
            if (fwPackage.Family != SCFUtils.GetFirmwareFamily(device.DeviceType))
            {
                throw new ArgumentException("The given firmware package is for the wrong device family.");
            }

            _updatingFirmware = true;
            if (fractionCompleteCallback == null)
                fractionCompleteCallback = f => { /* do nothing */ };

            Version origVer;
            FirmwareResult result = FirmwareResult.OtherFailure;
            // Captured as a string before the host can be replaced, for the later forced removals.
            string connectionPathID = device.ConnectionPathID.TryToString();
            _updatingFirmwareSerNo = device.SerialNumber;
            // A device missing from the map, or not an OrcaDevice, skips every stage and keeps
            // OtherFailure.
            if (_physicalDeviceMap.ContainsKey(device.ConnectionPathID) && device is OrcaDevice)
            {
                OrcaDevice dev = device as OrcaDevice;
                OrcaHandsetDevHost host = dev.DevHost;
                bool usesV2OpmFw = false;
                double totalStepCount;


                // Check for V2 OPM
                if (host.DeviceType == SCFDeviceType.USBPowerMeter8 || host.DeviceType == SCFDeviceType.LPM8)
                {
                    // The V2 step needs all three: a hardware version that parses to at least 8, a
                    // V2Opm.hex component in the package, and current firmware of 1.7 or later.
                    if (host.GetHardwareVersion().TryParseInt(0) >= 8 && fwPackage.HasComponent("V2Opm.hex") 
                        && host.FirmwareVersion >= new Version("1.7"))
                    {
                        usesV2OpmFw = true;
                    }
                }
                Logger.Debug("Updating firmware part 1...");

                // One step for part 1, one per language, and one more for the V2 step. For
                // example, with 2 languages and V2 the total is 4: part 1 reports 0.25, and the
                // language callbacks for c = 0 and 1 report 0.5 and 0.75.
                totalStepCount = selectedLanguages.Count() + 1;
                origVer = host.FirmwareVersion;

                // If we have V2 OPM fw file, then include total in status bar calculations to make Orca happy
                if (usesV2OpmFw == true)
                    totalStepCount += 1;


                result = host.UpdateFirmware(origVer, fwPackage);
                if (result == FirmwareResult.Success)
                {
                    // Have to do extra steps for releases prior to Orca 0.8.7
                    if (origVer.Build < 870 && SCFUtils.IsOrca(device.DeviceType))
                    {
                        Logger.Debug("Resetting device...");
                        // If the device does not come back in time, the flags are cleared, the
                        // entry is queued for removal and the method returns early.
                        if (!LowLevelResetDevice(ref host))
                        {
                            _updatingFirmware = false;
                            _updatingFirmwareSerNo = null;

                            _threadMarshaller.InvokeAsync(new Action<string>(ForceRemoveDevice), connectionPathID);

                            return FirmwareResult.ApplicationStartFailure;
                        }

                        // Need to update the host in case it changed
                        dev.DevHost = host;
                    }

                    Logger.Debug("Device re-arrived. Updating firmware part 2...");
                    fractionCompleteCallback(1.0 / totalStepCount);
                    Action<int> foreach_callback = (c) =>
                        {
                            fractionCompleteCallback((c + 1.0) / totalStepCount);
                        };

                    result = host.UpdateFirmwarePart2(foreach_callback, null, origVer, fwPackage, selectedLanguages);

                    if (result == FirmwareResult.Success)
                    {
                        // The configuration written depends on the edition flag of the
                        // environment.
                        if (FCProEnvironment.IsATTEdition)
                        {
                            host.SetConfig(OrcaConfiguration.ATT, fwPackage);
                        }
                        else
                        {
                            host.SetConfig(OrcaConfiguration.EVTARA, fwPackage);
                        }

                        // Update Orca 2.0 OPM firmware here if we have a V2 OPM fw file in the package
                        if (usesV2OpmFw == true)
                        {
                            Logger.Debug("Updating V2 OPM firmware...");

                            // Hold off on removal message since update OPM step always resets device
                            _lowLevelResetting = true;
                            _resettingDevHost = host;
                            _resettingSerNo = host.SerialNumber;

                            var opmUpdater = new V2OrcaOpmFirmwareUpdater(host, fwPackage);
                            var opmResult =
                                opmUpdater.UpdateFirmware((d, s) =>
                                                              { });

                            Logger.Debug("V2 OPM firmware update finished. Result: " + opmResult);

                            // A V2OpmFirmwareUpdateFailed outcome maps to V2OpmUpdateFailure;
                            // every other outcome maps to OtherFailure.
                            if (opmResult == V2OpmFwUpdateResult.V2OpmFirmwareUpdateFailed)
                            {
                                result = FirmwareResult.V2OpmUpdateFailure;
                            }
                            else
                            {
                                result = FirmwareResult.OtherFailure;
                            }

                            _resettingDevHost = null;
                            _resettingSerNo = null;
                            _lowLevelResetting = false;

                            // Always remove device to force re-discovery at the end, no need 
                            // to handle in calling method since language causes discovery events to mix up.
                            _threadMarshaller.InvokeAsync(new Action<string>(ForceRemoveDevice), connectionPathID);
                        }
                    }
                }
            }
            // Cleanup for every path except the early return above. A removal seen during the
            // update overrides the result and queues the removal of the entry.
            _updatingFirmware = false;
            _updatingFirmwareSerNo = null;
            if (_unexpectedRemoval)
            {
                _unexpectedRemoval = false;
                result = FirmwareResult.ApplicationStartFailure;
                _threadMarshaller.InvokeAsync(new Action<string>(ForceRemoveDevice), connectionPathID);
            }
            return result;
        }

        /// <summary>
        /// Renames every OrcaDevice in list order through one fixer instance, using the recorded
        /// base name or the current DisplayName when none is recorded. Devices earlier in the list
        /// are therefore seen first by the fixer.
        /// </summary>
        void FixDuplicateNames()
        {
            var fixer = new DuplicateNameFixer(2);

            var devicesToFix = _availableDevices.OfType<OrcaDevice>();
            foreach (var dev in devicesToFix)
            {
                string baseName = dev.DisplayName;
                if (_deviceBaseNameMap.ContainsKey(dev.ConnectionPathID))
                {
                    baseName = _deviceBaseNameMap[dev.ConnectionPathID];
                }

                dev.DisplayName = fixer.Fix(baseName);
            }
        }
        #endregion


        #region IOrcaDeviceMap Handler Methods

        void OnOPMArrived(EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice device)
        {
            lock (_lock)
            {
                // Only USBPowerMeter8 power meters are tracked. Each is stored even if no handset
                // has arrived yet, so OnDeviceArrived can attach it later.
                if (device != null && device.DeviceType == EVTARA.FIT.USBPowerMeter.DeviceType.USBPowerMeter8)
                {
                    _logicalDeviceMap[device.ConnectionPathID].Add(device);

                    if (_physicalDeviceMap.ContainsKey(device.ConnectionPathID))
                    {
                        _physicalDeviceMap[device.ConnectionPathID].LogicalOPM = device;
                    }
                }
            }
        }

        void OnOPMRemoved(EVTARA.FIT.FiberChek.Application.OPM.IOPMDevice device)
        {
            lock (_lock)
            {
                if (device != null && device.DeviceType == EVTARA.FIT.USBPowerMeter.DeviceType.USBPowerMeter8)
                {
                    // Only the logical list is updated; a LogicalOPM already set on the device
                    // object is left as it is.
                    _logicalDeviceMap[device.ConnectionPathID].Remove(device);
                }
            }
        }

        void OnMicroscopeArrived(IMicroscope device)
        {
            Logger.Debug("Microscope Arrived");
            lock (_lock)
            {
                // Only SCFMicroscope instances are tracked, stored even before their handset
                // arrives.
                if (device != null && device is SCFMicroscope)
                {
                    _logicalDeviceMap[device.ConnectionPathID].Add(device);

                    if (_physicalDeviceMap.ContainsKey(device.ConnectionPathID) && device is SCFMicroscope)
                    {
                        _physicalDeviceMap[device.ConnectionPathID].LogicalPCM = (SCFMicroscope)device;
                    }
                }
            }
        }

        void OnMicroscopeRemoved(IMicroscope device)
        {
            lock (_lock)
            {
                if (device != null && device is SCFMicroscope)
                {
                    // As with power meters, LogicalPCM on the device object is not cleared here.
                    _logicalDeviceMap[device.ConnectionPathID].Remove(device);
                }
            }
        }

        /// <summary>
        /// Reads a ConnectionPathID property from the given object through GetProperty. Any
        /// exception while reading it, a null value, or an unknown path gives null.
        /// </summary>
        public IOrcaDevice TryFindPhysicalDevice(object logicalDevice)
        {
            if (logicalDevice == null)
                return null;

            IOrcaDevice result = null;
            object connectionPathID = null;
            try
            {
                connectionPathID = logicalDevice.GetProperty<object>("ConnectionPathID");
            }
            catch { /* No action */ }

            if (connectionPathID != null && _physicalDeviceMap.ContainsKey(connectionPathID))
            {
                result = _physicalDeviceMap[connectionPathID];
            }

            return result;
        }

        public object[] TryFindLogicalDevices(IOrcaDevice physicalDevice)
        {
            var resultList = new object[0];
            
            // ContainsKey is checked first so that a lookup of an unknown path does not add an
            // empty list. The result is a new array, or an empty array for null or unknown input.
            if (physicalDevice != null && _logicalDeviceMap.ContainsKey(physicalDevice.ConnectionPathID))
            {
                resultList = _logicalDeviceMap[physicalDevice.ConnectionPathID].ToArray();
            }

            return resultList;
        }
        #endregion


        #region IOrcaDeviceManager Properties / Methods

        public IOrcaDevice SelectedDevice
        {
            get { return _selectedDeviceProp.Value; }
        }

        public ICATCommand<IOrcaDevice> SetSelectedDevice
        {
            get { return _setSelectedDeviceCmd; }
        }

        void SetSelectedDeviceImpl(IOrcaDevice device)
        {
            // No check is made that the device is in AvailableDevices.
            _selectedDeviceProp.Value = device;
        }

        public ReadOnlyObservableCollection<IOrcaDevice> AvailableDevices { get; private set; }

        public ICATCommand<IOrcaDevice> SetupDevice
        {
            get { return _setupDeviceCmd; }
        }

        void SetupDeviceImpl(IOrcaDevice device)
        {
            // Devices not in the current list are ignored. Otherwise a DeviceSetup is resolved for
            // the device and raised on the event registered in the constructor.
            if (_availableDevices.Contains(device))
            {
                DeviceSetup setup = _container.Resolve<DeviceSetup>(new DependencyOverride<IOrcaDevice>(device));

                var eventArgs = new CATEventArgs<DeviceSetup>(this, setup);
                _deviceSetupEvent.RaiseEvent(eventArgs);
            }
        }
        #endregion

        #region IDeviceSetupCommandProvider Members
        /// <summary>
        /// Builds a new list on each call, with one wrapper per device present at that moment,
        /// labelled with its DisplayName as it is then.
        /// </summary>
        public IEnumerable<ICATCommand> GetSetupCommands()
        {
            List<ICATCommand> cmds = new List<ICATCommand>();

            foreach (var dev in AvailableDevices)
                cmds.Add(new DeviceSetupCommandWrapper<IOrcaDevice>(this.SetupDevice, dev, dev.DisplayName));

            return cmds;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Repeated calls return at once once the flag is set.
            if (this.disposed)
                return;

            lock (_lock)
            {
                this.disposed = true;

                // Remove event handlers
                _orcaDiscovery.ItemArrived -= orcaDisc_DeviceArrived;
                _orcaDiscovery.ItemRemoved -= orcaDisc_DeviceRemoved;
                _opmDisco.ItemArrived -= opmDisc_ItemArrived;
                _opmDisco.ItemRemoved -= opmDisc_ItemRemoved;
                _micDisco.ItemArrived -= micDisc_ItemArrived;
                _micDisco.ItemRemoved -= micDisc_ItemRemoved;

                this._availableDevices.Clear();
                _logicalDeviceMap.Clear();
                _orcaDiscovery = null;
                _micDisco = null;
                _opmDisco = null;
            }
        }

        #endregion
    }
}
