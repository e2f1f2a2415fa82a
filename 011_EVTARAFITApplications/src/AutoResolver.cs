/*
 * Maps source types to extra target types per Unity container and creates those targets whenever
 * an object of a source type is built. Each resolver listens to static CATContainerExtension
 * events. When its container gets a new child, the child gets a child resolver linked back to it.
 * Each build-up in the resolver's own container resolves the registered targets, through the
 * thread marshaller when an invoke is required, and runs any callbacks queued for that object.
 * Target and lifetime lookups fall back through the parent chain.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EVTARA.FIT.Applications.Unity;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.UnityExtensions;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;
using System.Reflection;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using ResolveEventArgs = EVTARA.FIT.Applications.Unity.ResolveEventArgs;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// ResolveFor(object) assigns the object a target was resolved for to the first public instance
    /// property that carries this attribute.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class AutoResolverDependencyAttribute : Attribute
    {
        public AutoResolverDependencyAttribute()
        {

        }
    }

    public class AutoResolver : IAutoResolver, IDisposable
    {
        /// <summary>
        /// A queued ResolveForCallback request; the object is held weakly and matched by reference
        /// against each built instance.
        /// </summary>
        private class ResolveForCallbackEntry
        {
            public ResolveForCallbackEntry(object obj, Action<IEnumerable<object>> callback)
            {
                ObjectRef = new WeakReference(obj);
                Callback = callback;
            }

            public WeakReference ObjectRef;
            public Action<IEnumerable<object>> Callback;
        }

        /// <summary>
        /// Container is required
        /// </summary>
        [InjectionConstructor]
        public AutoResolver(IUnityContainer container)
            : this(container, null, null, true)
        {
        }

        /// <summary>
        /// Container is required, name is optional
        /// </summary>
        public AutoResolver(IUnityContainer container, string name, bool enableAutoResolve)
            : this(container, name, null, enableAutoResolve)
        {
        }

        /// <summary>
        /// The public constructors pass no parent; OnChildContainerCreated passes the resolver of
        /// the parent container.
        /// </summary>
        private AutoResolver(IUnityContainer container, string name, AutoResolver parent, bool enableAutoResolve)
        {
            _name = name;
            _container = container;
            _containerIndex = CATContainerExtension.GetContainerIndex(_container);
            _parent = parent;
            _registrations = new AutoAddDictionary<Type, ICollection<Type>>(() => { return new List<Type>(); });
            _lifetimeMap = new Dictionary<Type, AutoResolverLifetimeType>();
            _resolvedObjects = new WeakReferenceCollection<object>();
            _enableAutoResolve = enableAutoResolve;
            // Static events keep this resolver reachable until Dispose detaches it.
            CATContainerExtension.ChildContainerCreated += new Action<IUnityContainer>(OnChildContainerCreated);
            CATContainerExtension.BuildUpCompleted += new Action<ResolveEventArgs>(OnBuildUpCompleted);
            // The logger is static and is set by the first resolver constructed. It comes from an
            // ILoggerFactory in that resolver's container if one resolves, else it is a
            // NullLogger; later resolvers reuse it.
            if (_TryInitLogger)
            {
                _TryInitLogger = false;
                var loggerFactory = _container.TryResolve<ILoggerFactory>();
                if (loggerFactory != null)
                {
                    Logger = loggerFactory.CreateLogger("AutoResolver");
                }
                else
                {
                    Logger = new NullLogger();
                }
            }
        }

        private void OnBuildUpCompleted(ResolveEventArgs args)
        {
            // Every resolver receives every build-up, so only events from its own container that
            // yielded an instance are handled.
            if (_container == args.Container && args.BuilderContext.Existing != null)
            {
                var instance = args.BuilderContext.Existing;
                if (_enableAutoResolve)
                {
                    // The returned list is not needed here because ResolveFor(object) already
                    // injects the instance into the targets.
                    if (_threadMarshaller.IsInvokeRequired())
                    {
                        _threadMarshaller.InvokeAsync(new Func<object, IEnumerable<object>>(ResolveFor), new object[] { instance });
                    }
                    else
                    {
                        ResolveFor(instance);
                    }
                }
                // Iterates backwards so RemoveAt does not skip entries; each entry for this
                // instance gets its own ResolveFor result and is then removed, so it fires once.
                for (int i = _resolveForCallbacks.Count - 1; i >= 0; i--)
                {
                    if (_resolveForCallbacks[i].ObjectRef.Target == instance)
                    {
                        var autoResolvedObjects = ResolveFor(instance);
                        _resolveForCallbacks[i].Callback(autoResolvedObjects);
                        _resolveForCallbacks.RemoveAt(i);
                    }
                }
            }
        }

        private void OnChildContainerCreated(IUnityContainer child)
        {
            if (_container == child.Parent)
            {
                // The child resolver inherits the name and the auto-resolve setting. It is
                // registered in the child container under that name, or unnamed, so resolving
                // AutoResolver there yields it.
                var autoRes = new AutoResolver(child, _name, this, _enableAutoResolve);
                if (string.IsNullOrEmpty(_name))
                    child.RegisterInstance(autoRes, new HierarchicalLifetimeManager());
                else
                    child.RegisterInstance<AutoResolver>(_name, autoRes, new HierarchicalLifetimeManager());
            }
        }

        /// <summary>
        /// Only detaches the static handlers; a new delegate for the same method and target removes
        /// the one added in the constructor.
        /// </summary>
        public void Dispose()
        {
            CATContainerExtension.ChildContainerCreated -= new Action<IUnityContainer>(OnChildContainerCreated);
            CATContainerExtension.BuildUpCompleted -= new Action<ResolveEventArgs>(OnBuildUpCompleted);
        }

        public bool EnableAutoResolve
        {
            get { return _enableAutoResolve; }
        }

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Targets are kept in a list, so registering the same pair twice resolves it twice. The
        /// lifetime is stored per target type, so the latest Register for a toType sets its
        /// lifetime under every fromType.
        /// </summary>
        public void Register(Type fromType, Type toType, AutoResolverLifetimeType lifetimeType)
        {
            _registrations[fromType].Add(toType);
            _lifetimeMap[toType] = lifetimeType;
        }

        public IDictionary<Type, ICollection<Type>> Registrations
        {
            get { return _registrations; }
        }

        /// <summary>
        /// Targets come from this resolver or the nearest ancestor with a match, but are always
        /// resolved from this resolver's container. Every result is also tracked for
        /// ClearResolvedInstances, and no match yields an empty list.
        /// </summary>
        public IEnumerable<object> ResolveFor(Type fromType)
        {
            List<object> resolved = new List<object>();
            var toTypes = FindToTypes(fromType);
            if (toTypes != null)
            {
                if (Logger.IsFineTraceEnabled && toTypes.FirstOrDefault() != null)
                {
                    Logger.FineTrace("Container index: {0}, From Type: {1}, To Types: {2}", _containerIndex, fromType.GenericFriendlyName(), toTypes);
                }
                foreach (var toType in toTypes)
                {
                    object obj = _container.Resolve(toType);
                    var lifetimeType = FindLifetimeType(toType);
                    // Registration happens after Resolve, so the first object built for an
                    // unregistered target becomes the registered instance, and later resolutions
                    // in this container reuse it while its lifetime manager holds it.
                    if (lifetimeType != AutoResolverLifetimeType.None && !_container.IsRegistered(toType))
                    {
                        LifetimeManager lifetime = null;
                        // Every non-None lifetime other than ContainterControlled maps to
                        // ExternallyControlledLifetimeManager, which keeps only a weak reference.
                        if (lifetimeType == AutoResolverLifetimeType.ContainterControlled)
                            lifetime = new ContainerControlledLifetimeManager();
                        else
                            lifetime = new ExternallyControlledLifetimeManager();
                        _container.RegisterInstance(toType, obj, lifetime);
                    }
                    resolved.Add(obj);
                    _resolvedObjects.Add(obj);
                }
            }
            return resolved;
        }

        /// <summary>
        /// After the object is resolved, the AutoResolver will then inspect the object for a property with the 
        /// <see cref="EVTARA.FIT.Applications.AutoResolverDependencyAttribute"/> attribute, and assign the resolved reference to the object.
        /// </summary>
        public IEnumerable<object> ResolveFor(object obj)
        {
            // A null obj gives an empty result and injects nothing.
            IEnumerable<object> result = Enumerable.Empty<object>();
            if (obj != null)
                result = ResolveFor(obj.GetType());
            foreach (var res in result)
            {
                // Only the first marked public instance property is set; if its type cannot hold
                // obj, SetValue throws.
                var prop = res.GetType().GetProperties(BindingFlags.FlattenHierarchy | BindingFlags.Instance | BindingFlags.Public)
                    .Where(p => p.IsDefined(typeof(AutoResolverDependencyAttribute), true)).FirstOrDefault();
                if (prop != null)
                {
                    prop.SetValue(res, obj, null);
                }
            }
            return result;
        }

        /// <summary>
        /// While the container is still building an object of obj's type, the request is queued and
        /// finished by OnBuildUpCompleted. Otherwise the targets are injected and the callback runs
        /// at once. A null obj does nothing and never calls back.
        /// </summary>
        public void ResolveForCallback(object obj, Action<IEnumerable<object>> callback)
        {
            IEnumerable<object> result = Enumerable.Empty<object>();
            if (obj != null)
            {
                if (!CATContainerExtension.IsResolving(_container, obj.GetType(), null)) // Will resolve for asynchronously if resolving
                {
                    result = ResolveFor(obj);
                    if (callback != null)
                        callback.Invoke(result);
                }
                else
                {
                    _resolveForCallbacks.Add(new ResolveForCallbackEntry(obj, callback));
                }
            }
        }

        private System.Collections.Generic.List<ResolveForCallbackEntry> _resolveForCallbacks = new System.Collections.Generic.List<ResolveForCallbackEntry>();
        /// <summary>
        /// Decides whether auto-resolve in OnBuildUpCompleted runs inline or through InvokeAsync.
        /// </summary>
        private IThreadMarshaller _threadMarshaller = ThreadMarshallerService.GetThreadMarshaller();

        public void ClearResolvedInstances()
        {
            // Clear resolved instances from this container
            ClearResolvedInstancesHelper();

            // Clear resolved instances from all parent containers as well, 
            // since the this container could resolve instances from the parent container that need to be disposed
            for (var parent = _parent; parent != null; parent = parent._parent)
            {
                parent.ClearResolvedInstancesHelper();
            }
        }

        private void ClearResolvedInstancesHelper()
        {
            // Each tracked object is cleared from every registration in this container that holds
            // it, then tracking is reset.
            foreach (var obj in _resolvedObjects)
            {
                _container.ClearInstance(obj);
            }
            _resolvedObjects.Clear();
        }

        /// <summary>
        /// Stops at the nearest resolver with any match; ancestor registrations are not merged.
        /// Example: this resolver maps IFoo to A and its parent maps IFoo to B, so only A is
        /// returned.
        /// </summary>
        private IEnumerable<Type> FindToTypes(Type t)
        {
            IEnumerable<Type> toTypes = FindToTypes(t, Registrations); 
            if (toTypes != null)
                return toTypes;
            var parent = _parent;
            while (parent != null)
            {
                toTypes = FindToTypes(t, parent.Registrations);
                if (toTypes == null)
                    parent = parent._parent;
                else
                    return toTypes;
            }
            return null;
        }

        /// <summary>
        /// Same nearest-first search over the lifetime maps. With no entry anywhere, the result is
        /// default(AutoResolverLifetimeType), written by the last TryGetValue.
        /// </summary>
        private AutoResolverLifetimeType FindLifetimeType(Type t)
        {
            AutoResolverLifetimeType lifetime = AutoResolverLifetimeType.None;
            var result = _lifetimeMap.TryGetValue(t, out lifetime);
            if (result)
                return lifetime;
            for (var parent = _parent; parent != null && !result; parent = parent._parent)
            {
                result = parent._lifetimeMap.TryGetValue(t, out lifetime);
            }
            return lifetime;
        }

        /// <summary>
        /// Tries fromType and the interfaces from GetMostDerivedInterfaces as keys and concatenates
        /// the targets of every matching key. It returns null rather than an empty list on no
        /// match, so the caller moves on to the parent.
        /// </summary>
        private static IEnumerable<Type> FindToTypes(Type fromType, IDictionary<Type, ICollection<Type>> registrations)
        {
            if (registrations.Count == 0)
                return null;
            // Find all from types
            var fromTypes = fromType.GetMostDerivedInterfaces().Add(fromType); 
            List<Type> toTypes = new List<Type>();
            
            foreach (var t in fromTypes)
            {
                if (registrations.ContainsKey(t))
                {
                    toTypes.AddRange(registrations[t]);
                }
            }
            if (toTypes.Count <= 0)
                return null;
            return toTypes;
        }

        private static IEnumerable<Type> GetAllFromTypes(Type t)
        {
            // Get all same-level types (interfaces and concrete compatible types)
            Collection<Type> stypes = new Collection<Type>();
            stypes.Add(t);
            for (var bt = t.BaseType; bt != null && bt != typeof(object); bt = bt.BaseType)
            {
                stypes.Add(bt);
            }
            return t.GetInterfaces().Concat(stypes);
        }

        static private bool _TryInitLogger = true; 
        private AutoAddDictionary<Type, ICollection<Type>> _registrations;
        private Dictionary<Type, AutoResolverLifetimeType> _lifetimeMap;
        private WeakReferenceCollection<object> _resolvedObjects;
        private IUnityContainer _container;
        private int _containerIndex;
        private string _name;
        private AutoResolver _parent;
        private bool _enableAutoResolve;
        static private ILogger Logger;
    }

    /// <summary>
    /// Without a lifetime argument, targets are registered ContainterControlled, so the container
    /// holds them after their first resolution.
    /// </summary>
    public static class ResolverExtension
    {
        public static void Register<TFrom, TTo>(this IAutoResolver resolver)
        {
            resolver.Register(typeof(TFrom), typeof(TTo), AutoResolverLifetimeType.ContainterControlled);
        }

        public static void Register<TFrom, TTo>(this IAutoResolver resolver, AutoResolverLifetimeType lifetimeType)
        {
            resolver.Register(typeof(TFrom), typeof(TTo), lifetimeType);
        }
    }
}
