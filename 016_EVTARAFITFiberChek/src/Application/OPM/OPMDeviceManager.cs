/*
 * Keeps a list of connected optical power meters in step with a USB host discovery source, wraps
 * each host in a device object resolved from the Unity container, and tracks one selected device.
 * Arrival and removal events are moved onto the marshaller's thread, then, under a lock, update a
 * map keyed by connection path, the observable list and a base-name map, renumber duplicate
 * display names, and pass the change on to a discovery helper that other consumers subscribe to.
 * Selecting a device stops readings and detaches button handling on the old device, then
 * initializes and starts the new one. It also builds per-device setup commands that raise a
 * setup-opened event carrying a resolved setup view.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Unity;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using FIT = EVTARA.FIT;
using System.Windows;
using FITCmds = EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.FiberChek.Application.Devices;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.OPM
{
    public class OPMDeviceManager : IOPMDeviceManager, ISelector<IOPMDevice>, INotifyPropertyChanged, IDeviceSetupCommandProvider, IDiscovery<IOPMDevice>
    {
        private IUnityContainer _container;

        private ObservableProperty<IOPMDevice> _selectedOPMProperty;

        private CATActionCommand<IOPMDevice> _setSelectedOPMCommand;

        private ObservableCollection<IOPMDevice> _availableOPMs;

        /// <summary>
        /// Device per connection path ID; this is the membership check used by arrival, removal,
        /// selection and setup, so it must change together with _availableOPMs.
        /// </summary>
        private Dictionary<object, IOPMDevice> _availableOPMMap;

        /// <summary>
        /// Display name each device had when it arrived, keyed by connection path ID;
        /// FixDuplicateNames always renames from these base names so repeated renumbering does not
        /// build on earlier suffixes.
        /// </summary>
        private Dictionary<object, String> _deviceBaseNameMap;


        private USBPowerMeter.IOPMDevHostDiscovery _deviceDiscovery;

        private ObservableProperty<IReadingsLogger> _readingsLogger;

        private IEventScope _eventScope;
        private CATActionCommand<IOPMDevice> _setupDevice;

        private IRaisableEvent<DeviceSetup> _deviceSetupEvent;

        private IMessageBoxService _msgBoxSvc;
        private FIT.DotNetCommons.Threading.IThreadMarshaller _threadMarshaller;
        /// <summary>
        /// Keyed by ConnectionPathID (see constructor); republishes arrivals and removals through
        /// the IDiscovery&lt;IOPMDevice&gt; events after the manager's own collections are updated.
        /// </summary>
        private DiscoveryHelper<IOPMDevice, object> _discoveryHelper;

        /// <summary>
        /// Static and filled by the first instance constructed; later instances reuse these loggers
        /// and do not use their own factory for them.
        /// </summary>
        private static ILoggerFactory LoggerFactory;
        private static ILogger Logger;
        private static ILogger PropertyLogger;
        private static ILogger CommandLogger;

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Serializes OnDeviceArrived and OnDeviceRemoved so the map, list and base-name map change
        /// together.
        /// </summary>
        object _lock = new object();

        public OPMDeviceManager(USBPowerMeter.IOPMDevHostDiscovery deviceDiscovery, IUnityContainer container,
            IEventScope eventScope, IMessageBoxService msgBoxSvc, ILoggerFactory loggerFactory)
        {
            EVTARA.FIT.Applications.Utils.ReferenceCounter.AddReference(this);

            if (Logger == null)
            {
                Logger = loggerFactory.CreateLogger("OPMDeviceManager");
                PropertyLogger = loggerFactory.CreateLogger("OPMDeviceManager.Property");
                CommandLogger = loggerFactory.CreateLogger("OPMDeviceManager.Command");

                LoggerFactory = loggerFactory;
            }

            _container = container;
            _eventScope = eventScope.Root;
            _availableOPMs = new ObservableCollection<IOPMDevice>();
            AvailableOPMs = new ReadOnlyObservableCollection<IOPMDevice>(_availableOPMs);
            _availableOPMMap = new Dictionary<object, IOPMDevice>();
            _discoveryHelper = new DiscoveryHelper<IOPMDevice, object>((d) => { return d.ConnectionPathID; });
            _deviceBaseNameMap = new Dictionary<object, string>();

            _selectedOPMProperty = new ObservableProperty<IOPMDevice>(this, "SelectedOPM", NotifyPropertyChanged, PropertyLogger);
            _setSelectedOPMCommand = new CATActionCommand<IOPMDevice>(this, "SetSelectedOPM", SetSelectedOPMImpl, CommandLogger);

            //Enable/Disable logic for SetSelectedOPM Command
            PropertyEvaluator<bool> propEval = new PropertyEvaluator<bool>();
            // SetSelectedOPM can execute only while at least one device is listed; the
            // "AvailableOPMs.Count" trigger re-evaluates this as devices come and go.
            propEval.EvaluateFunction = () =>
                {
                    return _availableOPMs.Count > 0;
                };
            propEval.AddPropertyTrigger(this, "AvailableOPMs.Count");

            _setSelectedOPMCommand.ConfigureCanExecuteStrategy(propEval);

            // Only traces CanExecute changes of SetSelectedOPM; it is registered in KeepAliveRefs
            // against this manager.
            PropertyChangeNotifier _setSelectedOpmCanExecuteNotifier
                = new PropertyChangeNotifier(this, "SetSelectedOPM.CanExecute");
            _setSelectedOpmCanExecuteNotifier.PropertyChanged +=
                (prop, value) =>
                {
                    CommandLogger.Trace(
                        String.Format("OPMDeviceManager.SetSelectedOPM.CanExecute changed to {0}",
                        ((value != null) ? value.ToString() : null)));
                };
            EVTARA.FIT.Applications.Utils.KeepAliveRefs.Add(this, _setSelectedOpmCanExecuteNotifier);

            //Start Discovering OPM Devices
            _deviceDiscovery = deviceDiscovery;
            // Hosts already connected are added before the handlers are attached, so later changes
            // arrive only through the events.
            foreach (USBPowerMeter.OPMDeviceHost device in _deviceDiscovery.GetAvailableItems())
            {
                OnDeviceArrived(device);
            }
            _deviceDiscovery.ItemArrived += discovery_DeviceArrived;
            _deviceDiscovery.ItemRemoved += discovery_DeviceRemoved;

            _readingsLogger = new ObservableProperty<IReadingsLogger>(
                this, "ReadingsLogger", NotifyPropertyChanged, PropertyLogger);

            _setupDevice = new CATActionCommand<IOPMDevice>(this, "SetupDevice", SetupDeviceImpl, CommandLogger);

            _deviceSetupEvent = _eventScope.Register<DeviceSetup>(typeof(IOPMDeviceManager), EventIDs.Window.DeviceSetupOpened);

            _msgBoxSvc = msgBoxSvc;

            _threadMarshaller = EVTARA.FIT.DotNetCommons.Threading.ThreadMarshallerService.GetThreadMarshaller();
        }

        private void discovery_DeviceArrived(object sender, USBPowerMeter.OPMDeviceHost e)
        {
            // When called off the marshaller's thread, the handler re-posts itself asynchronously
            // and returns, so OnDeviceArrived only runs on that thread.
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.InvokeAsync(new EventHandler45<USBPowerMeter.OPMDeviceHost>(discovery_DeviceArrived), sender, e);
                return;
            }

            OnDeviceArrived(e);
        }

        private void discovery_DeviceRemoved(object sender, USBPowerMeter.OPMDeviceHost e)
        {
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.InvokeAsync(new EventHandler45<USBPowerMeter.OPMDeviceHost>(discovery_DeviceRemoved), sender, e);
                return;
            }

            OnDeviceRemoved(e);
        }

        private void OnDeviceArrived(USBPowerMeter.OPMDeviceHost opmDevHost)
        {
            Logger.Debug("");
            lock (_lock)
            {
                // A second arrival for a connection path already in the map is logged as a warning
                // and otherwise ignored.
                if (!_availableOPMMap.ContainsKey(opmDevHost.ConnectionPathID))
                {
                    OPMDevice device = null;

                    // Stays AdvancedOPM unless GetDeviceType overwrites the ref value during its
                    // query with WaitTimeOut(1000).
                    USBPowerMeter.DeviceType deviceType = USBPowerMeter.DeviceType.AdvancedOPM;
                    opmDevHost.GetDeviceType(new FIT.Devices.WaitTimeOut(1000), ref deviceType);


                    // PowerChek hosts resolve a PowerChekDevice with the host injected as
                    // PowerChekDeviceHost; every other type resolves a plain OPMDevice.
                    if (deviceType == USBPowerMeter.DeviceType.PowerChekOPM)
                    {
                        device = _container.Resolve<PowerChekDevice>(
                        new DependencyOverride<USBPowerMeter.PowerChekDeviceHost>(opmDevHost));
                    }
                    else
                    {
                        device = _container.Resolve<OPMDevice>(
                        new DependencyOverride<USBPowerMeter.OPMDeviceHost>(opmDevHost));
                    }
                    device.InitDeviceInfo();

                    // The base name is recorded before FixDuplicateNames rewrites DisplayName, so
                    // the stored value is the name the device reported.
                    _availableOPMMap.Add(device.ConnectionPathID, device);
                    _availableOPMs.Add(device);
                    _deviceBaseNameMap.Add(device.ConnectionPathID, device.DisplayName);

                    FixDuplicateNames();

                    _discoveryHelper.AddItem(device);

                    // The first device to arrive while nothing is selected becomes the selection.
                    if (_selectedOPMProperty.Value == null)
                    {
                        SetSelectedOPM.Execute(device);
                    }
                    // True when the host reports AdvancedOPM and the query did not return
                    // PowerChek, or when either the host or the query says PowerChek; the import
                    // workflow is then resolved with this manager injected, if it is registered.
                    if ((opmDevHost.DeviceType == EVTARA.FIT.USBPowerMeter.DeviceType.AdvancedOPM && deviceType != EVTARA.FIT.USBPowerMeter.DeviceType.PowerChekOPM)
                        || opmDevHost.DeviceType == EVTARA.FIT.USBPowerMeter.DeviceType.PowerChekOPM
                        || deviceType == EVTARA.FIT.USBPowerMeter.DeviceType.PowerChekOPM)
                    {
                        if (_container.IsRegistered<IOPMImportWorkflow>())
                        {
                            IOPMImportWorkflow importWorkflow = _container.Resolve<IOPMImportWorkflow>(new DependencyOverride<IOPMDeviceManager>(this));
                        }
                    }
                }
                else
                {
                    Logger.Warn("The available OPMs map already contains the given OPM Device Host.");
                }
            }
        }

        /// <summary>
        /// Recomputes every OPMDevice display name from its base name through one fixer, in list
        /// order, after each add and remove, so numbering reflects the current set of devices.
        /// </summary>
        private void FixDuplicateNames()
        {
            FIT.DotNetCommons.DuplicateNameFixer fixer = new FIT.DotNetCommons.DuplicateNameFixer(2);
            foreach (OPMDevice d in _availableOPMs.OfType<OPMDevice>())
            {
                string baseName = d.DisplayName;
                // A device with no recorded base name is renamed from its current display name.
                if (_deviceBaseNameMap.ContainsKey(d.ConnectionPathID))
                {
                    baseName = _deviceBaseNameMap[d.ConnectionPathID];
                }
                d.DisplayName = fixer.Fix(baseName);
            }
        }

        /// <summary>
        /// Clears the selection first, while the device is still in the map, then removes it from
        /// all three collections and the helper, and finally reselects if needed; e.g. with A and B
        /// listed and A selected, removing A sets the selection to null and then selects B.
        /// </summary>
        private void OnDeviceRemoved(USBPowerMeter.OPMDeviceHost opmDevHost)
        {
            Logger.Debug("");

            lock (_lock)
            {
                if (_availableOPMMap.ContainsKey(opmDevHost.ConnectionPathID))
                {
                    IOPMDevice device = _availableOPMMap[opmDevHost.ConnectionPathID];
                    bool changedSelection = false;
                    if (device == this.SelectedOPM)
                    {
                        // When the command is disabled (for example by OPMModule pushing false),
                        // the implementation is called directly so the removed device is still
                        // deselected and stopped.
                        if (this.SetSelectedOPM.CanExecute == true)
                        {
                            SetSelectedOPM.ExecuteNow(null);
                        }
                        else
                        {
                            SetSelectedOPMImpl(null);
                        }
                        changedSelection = true;
                    }

                    _availableOPMMap.Remove(opmDevHost.ConnectionPathID);
                    _availableOPMs.Remove(device);
                    _deviceBaseNameMap.Remove(opmDevHost.ConnectionPathID);

                    FixDuplicateNames();

                    _discoveryHelper.RemoveItem(device);

                    // Reselection happens only when the removed device was the selected one and
                    // another device remains; the first remaining device in list order is chosen.
                    if (changedSelection && _availableOPMs.Count > 0)
                    {
                        if (this.SetSelectedOPM.CanExecute == true)
                        {
                            this.SetSelectedOPM.Execute(_availableOPMs.First());
                        }
                        else
                        {
                            SetSelectedOPMImpl(_availableOPMs.First());
                        }
                    }
                }
                else
                {
                    Logger.Warn("The available OPMs map does not contains the given OPM Device Host.");
                }
            }
        }

        /// <summary>
        /// Does nothing if the device is already selected; otherwise stops readings on the current
        /// device and detaches its ButtonHeld handler before looking at the new one. A non-null
        /// device that is not in the map is not selected.
        /// </summary>
        private void SetSelectedOPMImpl(IOPMDevice OPM)
        {
            if (_selectedOPMProperty.Value == OPM)
            {
                return;
            }

            // Stop readings on old selected OPM and remove any event handling
            if (_selectedOPMProperty.Value != null)
            {
                _selectedOPMProperty.Value.StopReadings.Execute();
                _selectedOPMProperty.Value.ButtonHeld -= device_ButtonHeld;
            }

            if (OPM != null && _availableOPMMap.ContainsKey(OPM.ConnectionPathID))
            {
                _selectedOPMProperty.Value = OPM;

                // Initialize the newly selected device if it hasn't been already.
                if (!OPM.IsInitialized)
                {
                    OPM.Initialize.Execute();
                }

                OPM.StartReadings.Execute();

                // ButtonHeld is attached only to the selected device and detached when the
                // selection changes, so device_ButtonHeld only fires for the current selection.
                OPM.ButtonHeld += device_ButtonHeld;
            }
            else if (OPM == null)
            {
                _selectedOPMProperty.Value = null;
            }
        }

        public IOPMDevice SelectedOPM
        {
            get
            {
                return _selectedOPMProperty.Value;
            }
        }

        public ICATCommand<IOPMDevice> SetSelectedOPM
        {
            get
            {
                return _setSelectedOPMCommand;
            }
        }

        public ReadOnlyObservableCollection<IOPMDevice> AvailableOPMs { get; private set; }

        public IReadingsLogger ReadingsLogger
        {
            get { return _readingsLogger.Value; }
            set { _readingsLogger.Value = value; }
        }

        public ICATCommand<IOPMDevice> SetupDevice
        {
            get
            {
                return _setupDevice;
            }
        }

        #region ISelector<IOPMDevice> Members

        IOPMDevice ISelector<IOPMDevice>.SelectedItem
        {
            get { return this.SelectedOPM; }
        }

        ICATCommand<IOPMDevice> ISelector<IOPMDevice>.SetSelectedItem
        {
            get { return this.SetSelectedOPM; }
        }

        ReadOnlyObservableCollection<IOPMDevice> ISelector<IOPMDevice>.AvailableItems
        {
            get { return this.AvailableOPMs; }
        }

        #endregion

        /// <summary>
        /// Holding the device button sets a reference on the selected device.
        /// </summary>
        private void device_ButtonHeld(object sender, EventArgs e)
        {
            if (SelectedOPM != null)
                SelectedOPM.SetReference.Execute();
        }

        /// <summary>
        /// Acts only on devices still in the map: resolves a DeviceSetup view with the device
        /// injected and raises the DeviceSetupOpened event carrying that view.
        /// </summary>
        private void SetupDeviceImpl(IOPMDevice device)
        {
            if (_availableOPMMap.ContainsKey(device.ConnectionPathID))
            {
                DeviceSetup setupView = _container.Resolve<DeviceSetup>(new DependencyOverride<IOPMDevice>(device));
                FIT.Applications.Events.CATEventArgs<DeviceSetup> args = new FIT.Applications.Events.CATEventArgs<DeviceSetup>(this, setupView);
                _deviceSetupEvent.RaiseEvent(args);
            }


        }

        #region IDeviceSetupCommandProvider Members

        /// <summary>
        /// Builds a new list on every call, with one wrapped SetupDevice command per listed device
        /// whose DeviceType is not NoDevice, labelled with its current, possibly renumbered,
        /// display name.
        /// </summary>
        IEnumerable<ICATCommand> IDeviceSetupCommandProvider.GetSetupCommands()
        {
            List<ICATCommand> setupCmds = new List<ICATCommand>();

            foreach (IOPMDevice device in AvailableOPMs.Where(d => d.DeviceType != USBPowerMeter.DeviceType.NoDevice))
            {
                    setupCmds.Add(new DeviceSetupCommandWrapper<IOPMDevice>(SetupDevice, device, device.DisplayName));
            }

            return setupCmds;
        }

        #endregion

        #region IDiscovery<IOPMDevice> Members

        /// <summary>
        /// Served by the helper, which is updated after the manager's collections, so subscribers
        /// see a device only after it is listed and named.
        /// </summary>
        IEnumerable<IOPMDevice> IDiscovery<IOPMDevice>.GetAvailableItems()
        {
            return _discoveryHelper.GetAvailableItems();
        }

        /// <summary>
        /// Subscriptions go straight to the helper's events.
        /// </summary>
        event EventHandler45<IOPMDevice> IDiscovery<IOPMDevice>.ItemArrived
        {
            add { _discoveryHelper.ItemArrived += value; }
            remove { _discoveryHelper.ItemArrived -= value; }
        }

        event EventHandler45<IOPMDevice> IDiscovery<IOPMDevice>.ItemRemoved
        {
            add { _discoveryHelper.ItemRemoved += value; }
            remove { _discoveryHelper.ItemRemoved -= value; }
        }

        #endregion
    }
}
