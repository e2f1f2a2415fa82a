using System;
using System.Collections.Generic;

namespace EVTARA.FIT.Applications
{

    /// <summary>
    /// An automatic resolver that creates 'items' (i.e. configurations, specific run details viewmodels) of a 'type' from the current 'source'. 'Type'
    /// is any object that can be used as a key (e.g. a <see cref="Type"/> or a <see cref="String"/>). Items of a specific type are created when <see cref="ResolveFor(object)"/> (one at a time) are called.
    /// </summary>
    public interface IAutoResolver
    {
        /// <summary>
        /// The name of the resolver.
        /// </summary>
        /// <remarks>Values should be camelCase.</remarks>
        string Name { get; }

        /// <summary>
        /// Registers a type (i.e. a view model or a fields element) that should be created (and imported as a part for views) when the given 'type' is specified for creation.
        /// </summary>
        /// <param name="fromType">The 'type'/'from' type.</param>
        /// <param name="toType">The type of the item to create.</param>
        /// <param name="lifetimeType">The creation behavior for the item being created.</param>
        void Register(Type fromType, Type toType, AutoResolverLifetimeType lifetimeType);

        /// <summary>
        /// Gets a dictionary containing all of the registrations this resolver knows about.
        /// </summary>
        /// <remarks>The key is the type that will cause the resolver to auto-resolve. The value
        /// is a collection of the types the resolver will resolve to for the given input type.</remarks>
        IDictionary<Type, ICollection<Type>> Registrations { get; }

        /// <summary>
        /// Resolves the items to be created for the specified type using the specified 'source'. 
        /// </summary>
        /// <param name="fromType">The type of the instance resolve for.</param>
        /// <returns>The set of resolved instances..</returns>
        IEnumerable<object> ResolveFor(Type fromType);

        /// <summary>
        /// Resolves the items to be created for the type of the specified object using the specified 'source'. 
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>The set of resolved instances.</returns>
        IEnumerable<object> ResolveFor(object obj);

        /// <summary>
        /// Resolves the items to be created for the type of the specified object using the specified 'source' and invokes the supplied callback with the results. 
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="callback">The callback to invoke with the results. This callback *MUST* be static or able to tolerate being referenced directly - the resolver merely captures the reference.
        /// Specifying an instance-bound callback will result in memory leaks!</param>
        void ResolveForCallback(object obj, Action<IEnumerable<object>> callback);

        /// <summary>
        /// Clears all cached instances.
        /// </summary>
        void ClearResolvedInstances();

        /// <summary>
        /// Indicates whether or not autoresolution is enabled. When false, all autoresolution calls are disabled.
        /// </summary>
        bool EnableAutoResolve { get; }
    }
}
