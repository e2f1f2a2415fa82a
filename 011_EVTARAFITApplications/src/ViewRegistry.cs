/*
 * Maps model types to view types and view types to region names, then turns a model type into view
 * instances resolved from a Unity container and placed into Prism regions. Registries form a
 * chain: Parent resolves the registry with the same name from the parent container, and lookups
 * that find nothing locally continue up that chain. ResolveViews joins FindViewTypes, the
 * container, FindRegionName and the region manager. ClearViewInstances removes the instances it
 * registers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;

using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.Regions;
using System.Collections;

namespace EVTARA.FIT.Applications
{
    public class ViewRegistry : IViewRegistry
    {
        /// <summary>
        /// Unity picks this constructor; the registry is unnamed, which makes Parent look for the
        /// parent container's default IViewRegistry.
        /// </summary>
        [InjectionConstructor]
        public ViewRegistry(IUnityContainer container) :
            this(container, null)
        {
        }

        public ViewRegistry(IUnityContainer container, string name)
        {
            _name = name;
            _container = container;
            // Resolved once here, so IRegionManager must already be registered in the container
            // when the registry is built.
            _regionManager = _container.Resolve<IRegionManager>();
            _registrations = new AutoAddDictionary<Type, ICollection<Type>>(() => new List<Type>());
            _regionNamesMap = new Dictionary<Type, string>();
        }

        public string Name
        {
            get { return _name; }
        }

        public void RegisterViewType(Type viewType, Type modelType)
        {
            // Per-model collections come from the List<Type> factory, so registering the same view
            // type twice makes it resolve twice.
            _registrations[modelType].Add(viewType);
        }

        public void RegisterViewRegion(Type viewType, string regionName)
        {
            // Each view type has one region; a later call replaces the earlier name.
            _regionNamesMap[viewType] = regionName;
        }

        public System.Collections.Generic.IDictionary<System.Type, System.Collections.Generic.ICollection<System.Type>>
        ModelToViewTypes
        {
            get { return _registrations; }
        }

        public System.Collections.Generic.IDictionary<System.Type, string>
        ViewToRegionNames
        {
            get { return _regionNamesMap; }
        }
        public System.Collections.IEnumerable ResolveViews(Type modelType)
        {
            ArrayList views = new ArrayList();
            IEnumerable<Type> viewTypes = FindViewTypes(modelType);
            if (viewTypes != null)
            {
                foreach (Type viewType in viewTypes)
                {
                    // Resolve the View
                    object view = _container.Resolve(viewType);
                    // A view type with no prior registration gets its first instance registered,
                    // so the container hands that instance back on later resolves while it lives;
                    // the lifetime manager leaves the container without ownership of it.
                    if (!_container.IsRegistered(viewType))
                        _container.RegisterInstance(viewType, view, new ExternallyControlledLifetimeManager());

                    // if the View has a region, add it to the region
                    string regionName = FindRegionName(viewType);
                    // An empty name, possible after RegisterViewRegion with "", also skips region
                    // placement.
                    if (!string.IsNullOrEmpty(regionName))
                    {
                        _regionManager.TryAddToRegion(regionName, view);
                    }
                    
                    // and add it to the return
                    views.Add(view);
                }
            }
            return views;
        }

        /// <summary>
        /// Removes instances for the view types of this registry and of every ancestor, all through
        /// this registry's own container.
        /// </summary>
        public void ClearViewInstances()
        {
            this.ClearViewInstances(this.ModelToViewTypes.Values);
            IViewRegistry parent = this.Parent;
            while (parent != null)
            {
                this.ClearViewInstances(parent.ModelToViewTypes.Values);
                parent = parent.Parent;
            }
        }

        private void ClearViewInstances(IEnumerable<ICollection<Type>> viewTypes)
        {
            foreach (ICollection<Type> viewTypeCollection in viewTypes)
            {
                foreach (Type viewType in viewTypeCollection)
                {
                    _container.RemoveInstance(viewType);
                }
            }
        }

        private IEnumerable<Type> FindViewTypes(Type t)
        {
            // The first registry in the chain with any match supplies all the view types; matches
            // at different levels are not merged.
            IEnumerable<Type> viewTypes = ViewRegistry.FindViewTypes2(t, this.ModelToViewTypes);
            if (viewTypes != null)
                return viewTypes;

            IViewRegistry parent = this.Parent;
            while (parent != null)
            {
                viewTypes = ViewRegistry.FindViewTypes2(t, parent.ModelToViewTypes);
                if (viewTypes != null)
                    return viewTypes;
                parent = parent.Parent;
            }
            return null;
        }

        private static IEnumerable<Type> FindViewTypes2(Type modelType, IDictionary<Type, ICollection<Type>> registrations)
        {
            if (registrations.Count == 0)
                return null;

            // Candidates are the model's interfaces, then the model type itself, then its base
            // classes below object. For class B : A implementing I, views registered for I, B and
            // A are all gathered, in that order.
            IEnumerable<Type> assignableModelTypes = GetAllAssignableTypes(modelType);

            List<Type> viewTypes = new List<Type>();
            foreach (var assignableModelType in assignableModelTypes)
            {
                if (registrations.ContainsKey(assignableModelType))
                    viewTypes.AddRange(registrations[assignableModelType]);
            }

            if (viewTypes.Count > 0)
                return viewTypes;
            return null;
        }

        private static IEnumerable<Type> GetAllAssignableTypes(Type t)
        {
            Collection<Type> baseTypes = new Collection<Type>();
            baseTypes.Add(t);
            Type baseType = t.BaseType;
            // Because object is excluded, views registered for object match only a model whose
            // type is exactly object.
            while (baseType != null && baseType != typeof(object))
            {
                baseTypes.Add(baseType);
                baseType = baseType.BaseType;
            }
            return t.GetInterfaces().Concat(baseTypes);
        }

        /// <summary>
        /// Checks the local map first, then each ancestor in turn; the first non-null name wins,
        /// and the result is null when no registry has one.
        /// </summary>
        private string FindRegionName(Type viewType)
        {
            string regionName = null;
            _regionNamesMap.TryGetValue(viewType, out regionName);
            if (regionName != null)
                return regionName;

            IViewRegistry parent = this.Parent;
            while (parent != null)
            {
                parent.ViewToRegionNames.TryGetValue(viewType, out regionName);
                if (regionName == null)
                    parent = parent.Parent;
                else
                    return regionName;
            }
            return regionName;
        }

        public IViewRegistry Parent
        {
            get
            {
                // Recomputed on each access; a root container, or one whose parent lacks a
                // matching IViewRegistry registration, gives null and ends every chain walk.
                if (_container.Parent != null)
                {
                    // Case where unnamed ViewRegistry (root level) is accessed
                    if (_name == null && _container.Parent.IsRegistered<IViewRegistry>())
                        return _container.Parent.Resolve<IViewRegistry>();

                    // Case where named ViewRegistry is accessed
                    if (_name != null && _container.Parent.IsRegistered<IViewRegistry>(_name))
                        return _container.Parent.Resolve<IViewRegistry>(_name);
                }
                return null;
            }
        }

        private AutoAddDictionary<Type, ICollection<Type>> _registrations;
        private Dictionary<Type, string> _regionNamesMap;
        private IUnityContainer _container;
        private IRegionManager _regionManager;
        private string _name;
    }
}
