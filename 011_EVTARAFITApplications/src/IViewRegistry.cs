using System;
using System.Collections;
using System.Collections.Generic;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// A type that can be used to resolve types (i.e. view models) into views. When a view registry is created without a parent, it resolves view models to views. When it is created
    /// with a parent, it uses the parent's view model-type information but then resolves only for types that are in its own registry . This allows a viewregistry
    /// to add its list of view models to a list supplied by a parent. All of a view registry's views that are resolved without specifying a view region are resolved
    /// in conjunction with their root IViewRegistry. When a view registry has a parent, the parent's registry is not used to resolve unregioned views.
    /// </summary>
    public interface IViewRegistry
    {
        /// <summary>
        /// Registers a type that is a view with its corresponding model (viewtype and modeltype can be equal, viewmodels are a common specialization of modeltype
        /// but it doesn't have to be the root type to be used).
        /// </summary>
        /// <param name="viewType">The type of the view.</param>
        /// <param name="modelType">The type of the model that the view model handles.</param>
        void RegisterViewType(Type viewType, Type modelType);

        /// <summary>
        /// Resolves all views registered with the specified model type.
        /// </summary>
        /// <param name="modelType">Type of the model.</param>
        /// <returns></returns>
        IEnumerable ResolveViews(Type modelType);

        /// <summary>
        /// The region recorded here is exposed through ViewToRegionNames.
        /// </summary>
        void RegisterViewRegion(Type viewType, string regionName);

        string Name { get; }

        void ClearViewInstances();

        /// <summary>
        /// One model type maps to a collection of view types, so ResolveViews may return several
        /// views.
        /// </summary>
        IDictionary<Type, ICollection<Type>> ModelToViewTypes { get; }
        
        IDictionary<Type, string> ViewToRegionNames { get; }

        /// <summary>
        /// Null for a root registry. When set, unregioned views are not resolved through the
        /// parent's registry.
        /// </summary>
        IViewRegistry Parent { get; }
    }
}
