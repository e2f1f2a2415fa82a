/*
 * Keeps an observable list of ENI devices in step with a host discovery source, keyed by each
 * host's connection path ID. The constructor adds the hosts already available and then subscribes
 * to arrival and removal events. When the thread marshaller reports that an invoke is required,
 * each event is re-posted through it before the map and list are touched under a shared lock.
 * Every change recomputes display names from device models. Commands select a device or open its
 * setup, which resolves a DeviceSetup and raises an event, and Dispose unsubscribes and empties
 * both collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVTARA.FIT.ENI;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Communication;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.Applications.Events;
using Microsoft.Practices.Unity;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.Devices;

namespace EVTARA.FIT.FiberChek.Application.ENI
{
    public class ENIDeviceManager2 : IENIDeviceManager2, IDeviceSetupCommandProvider, IDisposable
    {
        private IENIDeviceHostDiscovery2 _devHostDisco;
        public ENIDeviceManager2(IENIDeviceHostDiscovery2 devHostDisco, IUnityContainer container, IEventScope eventScope)
        {
            _container = container;
            _devHostDisco = devHostDisco;
            _availableDevices = new ObservableCollection<IENIDevice2>();
            AvailableDevices = new ReadOnlyObservableCollection<IENIDevice2>(this._availableDevices);
            _deviceMap = new Dictionary<object, ENIDevice2>();
            // Captured once here and used by both discovery handlers to decide whether to re-post
            // themselves.
            _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();
            _lock = new object();

            // Hosts already present are added before subscribing; the duplicate check in
            // OnDeviceArrived ignores any host whose ID is already mapped.
            foreach (IENIDeviceHost dev in _devHostDisco.GetAvailableItems())
            {
                OnDeviceArrived(dev);
            }
            _devHostDisco.ItemArrived += devHostDisco_DeviceArrived;
            _devHostDisco.ItemRemoved += devHostDisco_DeviceRemoved;
            // Starts at the default value (null) and has a no-op change callback; only
            // SetSelectedDevice assigns it.
            _selectedDeviceProp = new ObservableProperty<IENIDevice2>(this, "SelectedDevice", delegate { });
            // Assigns whatever device is passed, with no check against AvailableDevices.
            _setSelectedDeviceCmd = new CATActionCommand<IENIDevice2>(this, "SetSelectedDevice", d => _selectedDeviceProp.Value = d);
            _setupDeviceCmd = new CATActionCommand<IENIDevice2>(this, "SetupDevice", SetupDeviceImpl);

            // Raised by SetupDeviceImpl with the resolved DeviceSetup as payload.
            _deviceSetupEvent = eventScope.Register<DeviceSetup>(this.GetType(), EventIDs.Window.DeviceSetupOpened);
        }

        private void devHostDisco_DeviceArrived(object sender, IENIDeviceHost e)
        {
            // The handler re-posts itself asynchronously with the same arguments and returns, so
            // OnDeviceArrived runs only on the marshalled call.
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.InvokeAsync(new EventHandler45<IENIDeviceHost>(devHostDisco_DeviceArrived), sender, e);
                return;
            }
            this.OnDeviceArrived(e);
        }

        private void devHostDisco_DeviceRemoved(object sender, IENIDeviceHost e)
        {
            if (_threadMarshaller.IsInvokeRequired())
            {
                _threadMarshaller.InvokeAsync(new EventHandler45<IENIDeviceHost>(devHostDisco_DeviceRemoved), sender, e);
                return;
            }
            OnDeviceRemoved(e);
        }

        private void OnDeviceArrived(IENIDeviceHost devHost)
        {
            lock (_lock)
            {
                // ConnectionPathID is the key, so a second arrival with the same ID is ignored and
                // each path maps to exactly one ENIDevice2.
                var id = devHost.ConnectionPathID;
                if (this._deviceMap.ContainsKey(id))
                {
                    return;
                }
                ENIDevice2 dev = new ENIDevice2(devHost);
                _deviceMap.Add(id, dev);
                this._availableDevices.Add(dev);
                // All names are recomputed, because adding a device can make its model name
                // collide with one already listed.
                FixDuplicateNames();

                // Resolved with this manager injected for IENIDeviceManager2 on every new device;
                // the returned instance is not kept here.
                if (_container.IsRegistered<IENIProjectImportWorkflow>())
                {
                    _container.Resolve<IENIProjectImportWorkflow>(new DependencyOverride<IENIDeviceManager2>(this));
                }
            }
        }

        private void OnDeviceRemoved(IENIDeviceHost devHost)
        {
            lock (_lock)
            {
                var connPathId = devHost.ConnectionPathID;
                // Unknown IDs are ignored, so a repeated removal of the same host does nothing.
                if (!_deviceMap.ContainsKey(connPathId))
                {
                    return;
                }
                ENIDevice2 dev = this._deviceMap[connPathId];
                _deviceMap.Remove(connPathId);
                this._availableDevices.Remove(dev);
                // Names are recomputed over the remaining devices, since a removal can change
                // which models are duplicated.
                FixDuplicateNames();
            }
        }

        private void FixDuplicateNames()
        {
            // A new fixer on each pass, so its state covers only the current list, walked in
            // collection order.
            var fixer = new DuplicateNameFixer(2);
            foreach (ENIDevice2 dev in this._availableDevices.OfType<ENIDevice2>())
            {
                dev.DisplayName = fixer.Fix(dev.Device.Model);
            }
        }

        #region Members

        private ObservableProperty<IENIDevice2> _selectedDeviceProp;
        private CATActionCommand<IENIDevice2> _setSelectedDeviceCmd;
        private CATActionCommand<IENIDevice2> _setupDeviceCmd;
        private ObservableCollection<IENIDevice2> _availableDevices;
        /// <summary>
        /// Mirrors _availableDevices by ConnectionPathID; both are changed together under _lock so
        /// they never disagree.
        /// </summary>
        private IDictionary<object, ENIDevice2> _deviceMap;
        private IUnityContainer _container;
        private IRaisableEvent<DeviceSetup> _deviceSetupEvent;
        private IThreadMarshaller _threadMarshaller;
        /// <summary>
        /// Serialises arrival, removal and Dispose over the map and the device list.
        /// </summary>
        private object _lock;

        #endregion

        #region IENIDeviceManager2 Members

        public IENIDevice2 SelectedDevice
        {
            get
            {
                return _selectedDeviceProp.Value;
            }
        }

        public ICATCommand<IENIDevice2> SetSelectedDevice
        {
            get
            {
                return _setSelectedDeviceCmd;
            }
        }

        public ReadOnlyObservableCollection<IENIDevice2> AvailableDevices
        {
            get;
            private set;
        }

        public ICATCommand<IENIDevice2> SetupDevice
        {
            get
            {
                return _setupDeviceCmd;
            }
        }

        private void SetupDeviceImpl(IENIDevice2 device)
        {
            // Devices not currently listed, including removed ones or null, are ignored, so setup
            // only opens for present devices.
            if (!this._availableDevices.Contains(device))
            {
                return;
            }
            // The container builds the setup view with this device supplied for IENIDevice2.
            DeviceSetup devSetup = _container.Resolve<DeviceSetup>(new DependencyOverride<IENIDevice2>(device));
            var args = new CATEventArgs<DeviceSetup>(this, devSetup);
            _deviceSetupEvent.RaiseEvent(args);
        }

        #endregion

        #region IDeviceSetupCommandProvider Members

        public IEnumerable<ICATCommand> GetSetupCommands()
        {
            // A fresh list on each call; each wrapper binds SetupDevice to one device and takes
            // its DisplayName as it is now, so later renames are not reflected.
            List<ICATCommand> cmds = new List<ICATCommand>();
            foreach (var dev in AvailableDevices)
            {
                cmds.Add(new DeviceSetupCommandWrapper<IENIDevice2>(this.SetupDevice, dev, dev.DisplayName));
            }
            return cmds;
        }

        #endregion

        #region IDisposable Members

        private bool disposed = false;

        public void Dispose()
        {
            // Repeated calls return here; the flag itself is set inside the lock.
            if (this.disposed)
            {
                return;
            }
            lock (_lock)
            {
                this.disposed = true;
                _devHostDisco.ItemArrived -= devHostDisco_DeviceArrived;
                _devHostDisco.ItemRemoved -= devHostDisco_DeviceRemoved;
                _deviceMap.Clear();
                _availableDevices.Clear();
                // Dropped only after both handlers have been detached.
                _devHostDisco = null;
            }
        }
        
        #endregion
    }
}
