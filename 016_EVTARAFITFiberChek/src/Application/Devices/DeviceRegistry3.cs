using System;
using System.Collections.Generic;
using EVTARA.FIT.Communication.Discovery;
using EVTARA.FIT.DotNetCommons;
using System.Linq;

namespace EVTARA.FIT.FiberChek.Application.Devices
{
    /// <summary>
    /// Represents a module registry, designed for connected measurement devices.
    /// </summary>
    public class DeviceRegistry3 : IModuleRegistry
    {
        /// <summary>
        /// Encapsulates registration information.
        /// </summary>
        private class Registration
        {
            /// <summary>
            /// MatchFunc receives each raw discovery item as object and must handle every item type
            /// any discovery produces.
            /// </summary>
            public Func<object, bool> MatchFunc;
            public Type Type;
        }

        /// <summary>
        /// Encapsulates the existing modules, does discovery of modules based on matching with a discovery, and notifies of new modules as they arrive.
        /// </summary>
        private DiscoveryHelper<Type, Type> _moduleDiscoHelper;

        private IList<MyDiscoveryHelper> _discoveryHelpers = new List<MyDiscoveryHelper>();

        private IList<Registration> _registrations = new List<Registration>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceRegistry3"/> class.
        /// </summary>
        /// <param name="initialModules">The types of the initial modules.</param>
        public DeviceRegistry3(IEnumerable<Type> initialModules)
        {
            // The module type serves as its own key.
            _moduleDiscoHelper = new DiscoveryHelper<Type, Type>((t) => {
                                                                            return t;
                                                                        });

            foreach (Type t in initialModules)
            {
                _moduleDiscoHelper.AddItem(t);
            }

            // The handler is attached only after the initial modules are added, so those additions
            // happen with no listener.
            _moduleDiscoHelper.ItemArrived += new EventHandler45<Type>(moduleDiscoHelper_ItemArrived);
        }
        
        /// <summary>
        /// Registers a <see cref="IDiscovery{T}"/> with this instance.
        /// </summary>
        /// <typeparam name="T">The generic discovery item type.</typeparam>
        /// <param name="discovery">The discovery.</param>
        public void AddDiscovery<T>(IDiscovery<T> discovery)
        {
            // Items already available are matched against the registrations present right now. If
            // RegisterType is called later, those items are matched again only when Initialize
            // runs.
            MyDiscoveryHelper discoHelper = new MyDiscoveryHelper<T>(this, discovery);
            foreach (var item in discoHelper.GetAvailableItems())
            {
                OnItemArrived(item);
            }
            _discoveryHelpers.Add(discoHelper);
        }

        /// <summary>
        /// Registers a type mapping for modules, using a function that matches discovery items.
        /// </summary>
        /// <param name="matchFunc">The function that decides whether a discovery item matches.</param>
        /// <param name="moduleType">The module type.</param>
        public void RegisterType(Func<object, bool> matchFunc, Type moduleType)
        {
            Registration registration = new Registration();
            registration.MatchFunc = matchFunc;
            registration.Type = moduleType;
            _registrations.Add(registration);
        }

        /// <summary>
        /// Registers a type mapping for modules, and a type of device information.
        /// </summary>
        /// <param name="itemType">A discovery item type.</param>
        /// <param name="moduleType">The module type.</param>
        public void RegisterType(Type itemType, Type moduleType)
        {
            // o.GetType() means a null discovery item throws here.
            RegisterType((o) =>
            {
                return itemType.IsAssignableFrom(o.GetType());
            }, moduleType);
        }

        /// <summary>
        /// Should be called after all registrations have occurred. Does a scan for available instances, and notifies if new discoveries arrive.
        /// </summary>
        public void Initialize()
        {
            // go through all available
            foreach (var h in _discoveryHelpers) 
            {
                // Rescans every discovery, so items offered by AddDiscovery are offered again.
                // Whether a module type already added is reported again depends on
                // DiscoveryHelper.
                foreach (var item in h.GetAvailableItems())
                {
                    OnItemArrived(item);
                }
            }
        }

        /// <summary>
        /// Handles the arrival of a new item from a discovery service.
        /// </summary>
        /// <param name="item">The new discovery item.</param>
        private void OnItemArrived(object item)
        {
            // A single item can match several registrations. Every matching module type is added.
            foreach (Registration r in _registrations)
            {
                if (r.MatchFunc.Invoke(item))
                {
                    _moduleDiscoHelper.AddItem(r.Type);
                }
            }
        }

        /// <summary>
        /// Handles the arrival of a new discovery item, and notifies of a new module being discovered.
        /// </summary>
        private void moduleDiscoHelper_ItemArrived(object sender, Type e)
        {
            if (NewDeviceModule != null)
            {
                NewDeviceModule(this, new EventArgs<Type>(e));
            }
        }

        /// <summary>
        /// Indicates a new device module has been discovered.
        /// </summary>
        public event EventHandler<EventArgs<Type>> NewDeviceModule;

        /// <summary>
        /// Gets an enumerable of all the available modules.
        /// </summary>
        public IEnumerable<Type> AvailableModules
        {
            get 
            {
                return _moduleDiscoHelper.GetAvailableItems();
            }
        }

        /// <summary>
        /// Helper class to get around generics problems.
        /// </summary>
        private abstract class MyDiscoveryHelper
        {
            public abstract IEnumerable<object> GetAvailableItems();
        }

        /// <summary>
        /// Encapsulates the registered discovery helpers and does the work of scanning for available/newly discovered.
        /// </summary>
        /// <typeparam name="T">The discovery item type.</typeparam>
        private class MyDiscoveryHelper<T> : MyDiscoveryHelper
        {
            private DeviceRegistry3 _parent;
            private IDiscovery<T> _discovery;

            public MyDiscoveryHelper(DeviceRegistry3 parent, IDiscovery<T> discovery)
            {
                _parent = parent;
                _discovery = discovery;
                // The helper stays subscribed for the discovery's lifetime. New items go straight
                // to the parent's matching.
                discovery.ItemArrived += new EventHandler45<T>(discovery_ItemArrived);
            }

            private void discovery_ItemArrived(object sender, T e)
            {
                _parent.OnItemArrived(e);
            }

            public override IEnumerable<object> GetAvailableItems()
            {
                // Cast boxes value-type items so they can be matched as object.
                return _discovery.GetAvailableItems().Cast<object>();
            }
        }
    }
}
