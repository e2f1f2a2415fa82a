/*
 * Keeps a set of module interface types that are available because matching hardware is connected.
 * Configure maps hardware IDs to module interfaces, which also tells the discovery object which
 * IDs to watch. Initialize then turns on arrival notifications and adds the module types of each
 * present device that has a mapping. After that, arrival events add further types and raise
 * NewDeviceModule once for each type newly added. The set ignores duplicates, so a type mapped
 * from several IDs appears only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Application.Inspection;
using EVTARA.FIT.FiberChek.Application.OPM;

namespace EVTARA.FIT.FiberChek.Application.Devices
{
    [Obsolete("Use DeviceRegistry2 instead.")]
    public class DeviceRegistry : IModuleRegistry
    {
        private EVTARA.FIT.Devices.HardwareDiscovery _deviceDiscovery;
        /// <summary>
        /// Maps each hardware ID to the module interfaces it provides. Register indexes an ID
        /// without a ContainsKey check, so it depends on the indexer creating an empty set for a
        /// new ID.
        /// </summary>
        private AutoAddDictionary<EVTARA.FIT.Devices.HardwareID, Set<Type>> _idToTypeMap;
        private Set<Type> _availableDeviceModules;

        public event EventHandler<EventArgs<Type>> NewDeviceModule;

        public DeviceRegistry()
        {
            _deviceDiscovery = new EVTARA.FIT.Devices.HardwareDiscovery();
            _deviceDiscovery.DeviceArrived += devDisc_DeviceArrived;
            _idToTypeMap = new AutoAddDictionary<EVTARA.FIT.Devices.HardwareID, Set<Type>>();
            _availableDeviceModules = new Set<Type>();
        }

        /// <summary>
        /// Seeds the available set with types that need no discovery. The shown code never removes
        /// entries, so these stay available.
        /// </summary>
        public DeviceRegistry(IEnumerable<Type> initialModules)
            : this()
        {
            foreach (Type t in initialModules)
            {
                _availableDeviceModules.Add(t);
            }
        }

        public void Configure()
        {
            // Two IDs map to IOPMModule, so either device makes that module available, and the set
            // holds it once.
            Register(new EVTARA.FIT.Devices.HardwareID(0x158E, 0x2001), typeof(IInspectionModule));
            Register(new EVTARA.FIT.Devices.HardwareID(0x03EB, 0x2013), typeof(IOPMModule));
            Register(new EVTARA.FIT.Devices.HardwareID(0x158E, 0x2010), typeof(IOPMModule));
        }

        public void Initialize()
        {
            // Notifications start before current devices are listed, so a device arriving in
            // between is not missed. If it is seen twice, Set.Add absorbs the duplicate.
            _deviceDiscovery.InitializeNotification();
            foreach (EVTARA.FIT.Devices.HardwareID id in (from h in _deviceDiscovery.GetAvailableDevices() select h.HardwareID))
            {
                if (_idToTypeMap.ContainsKey(id))
                {
                    foreach (Type t in _idToTypeMap[id])
                    {
                        _availableDeviceModules.Add(t);
                    }
                }
            }
        }

        public IEnumerable<Type> AvailableModules
        {
            // Returns a snapshot list so callers can enumerate it while arrival events keep
            // changing the set.
            get { return _availableDeviceModules.ToList(); }
        }

        public void Register(EVTARA.FIT.Devices.HardwareID devID, Type moduleInterface)
        {
            _idToTypeMap[devID].Add(moduleInterface);
            _deviceDiscovery.AddHardwareID(devID);
        }

        #region Events (listeners)

        /// <summary>
        /// Only Arrive events for mapped IDs count. Set.Add returns false for a type already
        /// present, so a second device mapped to IOPMModule raises no event.
        /// </summary>
        void devDisc_DeviceArrived(object sender, EVTARA.FIT.Devices.HardwareDiscoveryEventArgs e)
        {
            if (e.EventType == EVTARA.FIT.Devices.DiscoveryEventType.Arrive && _idToTypeMap.ContainsKey(e.HardwareID))
            {
                foreach (Type t in _idToTypeMap[e.HardwareID])
                {
                    var reallyAdded = _availableDeviceModules.Add(t);
                    if (reallyAdded && NewDeviceModule != null)
                    {
                        NewDeviceModule(this, new EventArgs<Type>(t));
                    }
                }
            }
        }

        #endregion
    }
}
