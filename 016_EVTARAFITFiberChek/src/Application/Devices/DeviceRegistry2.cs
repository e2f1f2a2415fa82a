/*
 * Maps device interface types to module types and turns discovered devices into module
 * notifications. Device arrivals from the aggregator, and items passed to OnDiscoverableArrived,
 * are matched against the map by assignability. Each matched module type is added to a discovery
 * helper, whose ItemArrived event is forwarded as NewDeviceModule. RegisterDevInterfaceType fills
 * the map, so registrations must come before the arrivals they should match, and Initialize
 * replays the devices the aggregator already reports.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using EVTARA.FIT.Devices;
using EVTARA.FIT.Devices.Legacy;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Devices
{
    /// <summary>
    /// <para>This class implements the IModuleRegistry interface to provide a central registry to track and notify about device types, modules, and device interface objects.</para>
    /// <para>The class maps device interface types to device module types. When a device interface is discovered, the module types registered 
    /// for it become available and a notification is raised for each new module.</para>
    /// </summary>
    public class DeviceRegistry2 : IModuleRegistry
    {
        private static ILogger Logger = LoggingService.GetLogger(typeof(DeviceRegistry2));

        /// <summary>
        /// Each key is a device interface type and its value lists that type's module types without
        /// duplicates; registration reads the indexer directly, with no ContainsKey check.
        /// </summary>
        private AutoAddDictionary<Type, List<Type>> _devIntToModuleMap = new AutoAddDictionary<Type, List<Type>>();

        /// <summary>
        /// Holds the module types made available, both initial and discovered; the selector passed
        /// in the constructor returns each Discoverable's wrapped Type.
        /// </summary>
        private DiscoveryHelper<Discoverable<Type>, Type> _moduleDiscoHelper;
        private IDeviceInterfaceDiscoveryAggregator<IDeviceInterface> _aggregator;

        public event EventHandler<EventArgs<Type>> NewDeviceModule;

        public IEnumerable<Type> AvailableModules
        {
            get 
            { 
                // ToList copies the current items, so callers get a snapshot rather than a live
                // query.
                return _moduleDiscoHelper.GetAvailableItems().Select(d => d.Item).ToList(); 
            }
        }

        public DeviceRegistry2()
            : this(Enumerable.Empty<Type>())
        {
        }

        public DeviceRegistry2(IEnumerable<Type> initialModules)
        {
            _moduleDiscoHelper = new DiscoveryHelper<Discoverable<Type>, Type>(d=>d.Item);
            foreach (Type type in initialModules)
            {
                _moduleDiscoHelper.AddItem(new Discoverable<Type>(type));
            }

            // The handler is attached only after the initial modules are added, so those adds run
            // before any handler is subscribed.
            _moduleDiscoHelper.ItemArrived +=new EventHandler<DiscoveryEventArgs<Discoverable<Type>>>(moduleDiscoHelper_ItemArrived);

            _aggregator = new DeviceInterfaceDiscoveryAggregator<IDeviceInterface>();
            _aggregator.DeviceArrived += new EventHandler<DeviceDiscoveryEventArgs<IDeviceInterface>>(aggregator_DeviceArrived);
        }

        void moduleDiscoHelper_ItemArrived(object sender, DiscoveryEventArgs<Discoverable<Type>> e)
        {
            if (NewDeviceModule != null)
            {
                NewDeviceModule(this, new EventArgs<Type>(e.Item));
            }
        }

        void aggregator_DeviceArrived(object sender, DeviceDiscoveryEventArgs<IDeviceInterface> e)
        {
            // A null interface would otherwise fail later at item.GetType() in
            // OnDiscoverableArrived.
            if (e == null || e.DeviceInterface == null)
            {
                throw new ArgumentNullException();
            }

            OnDeviceArrived(e.DeviceInterface);
        }

        private void OnDeviceArrived(IDeviceInterface devInterface)
        {
            OnDiscoverableArrived(devInterface);
        }

        public void OnDiscoverableArrived(IDiscoverable item)
        {
            // Matching uses the item's runtime type, so a class implementing several registered
            // interfaces collects modules from all of them.
            var moduleTypes = FindModuleTypes(item.GetType()).ToList();
            if (moduleTypes.Count == 0)
            {
                Logger.Debug("No device modules found for discoverable item of type {0}", item.GetType().FullName);
            }
            foreach (var modType in moduleTypes)
            {
                // Each module type is converted to a Discoverable<Type> and handed to the helper,
                // whose ItemArrived leads to NewDeviceModule.
                _moduleDiscoHelper.AddItem((Discoverable<Type>)modType);
            }
        }

        public void Initialize()
        {
            // Sends each device the aggregator currently lists through the same path as a
            // DeviceArrived event.
            foreach (IDeviceInterface device in _aggregator.GetAvailableDevices())
            {
                OnDeviceArrived(device);
            }
        }

        /// <include file='IModuleRegistry.xmldoc' path='Interface/Method[@name="AddDevice"]/*'/>
        public void RegisterDevInterfaceType(Type devInterfaceType, Type moduleType)
        {
            var modules = _devIntToModuleMap[devInterfaceType];
            // Registering the same pair twice leaves a single entry.
            if (!modules.Contains(moduleType))
            {
                modules.Add(moduleType);
            }
        }

        /// <summary>
        /// Returns an exact key if there is one, otherwise the first key in enumeration order that
        /// the type is assignable to, or null.
        /// </summary>
        private Type FindClosestAssignableMatch(Type t)
        {
            Type match = null;
            if (_devIntToModuleMap.ContainsKey(t))
            {
                match = t;
            }
            else
            {
                match = _devIntToModuleMap.Keys.Where(k => k.IsAssignableFrom(t)).FirstOrDefault();
            }
            return match;
        }

        private IEnumerable<Type> FindModuleTypes(Type devIntType)
        {
            // Example: with IA mapped to M1, and IB mapped to M1 and M2, a type implementing both
            // matches both keys and collects M1, M1, M2; the final Distinct gives M1, M2.
            var types = _devIntToModuleMap.Keys.Where(t => t.IsAssignableFrom(devIntType)).Distinct();
            var results = new List<Type>();
            foreach (var t in types)
            {
                results.AddRange(_devIntToModuleMap[t]);
            }
            return results.Distinct();
        }

        public void AddDeviceDiscovery<T>(IDeviceInterfaceDiscovery<T> discovery)
            where T : IDeviceInterface
        {
            _aggregator.Add(discovery);
        }

        public void RemoveDeviceDiscovery<T>(IDeviceInterfaceDiscovery<T> discovery)
            where T : IDeviceInterface
        {
            _aggregator.Remove(discovery);
        }
    }
}
