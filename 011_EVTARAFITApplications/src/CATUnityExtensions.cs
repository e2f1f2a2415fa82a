/*
 * Static Unity container helpers: per-type instance collections stored inside the container,
 * interface hub and switch registrations that fall back to plain instances, lookups of already
 * created instances, and deferred callbacks for instances not created yet. The static constructor
 * subscribes to CATContainerExtension's build-up and instance-registered events.
 * ResolveExistingOrCallBack queues a callback under a hash of type, name and container. Whichever
 * event later reports the same hash runs every callback queued for it and drops the entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Prism.UnityExtensions;
using EVTARA.FIT.Applications.Unity;
using EVTARA.FIT.DotNetCommons.Collections;
using System.Reflection;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Threading;
using ResolveEventArgs = EVTARA.FIT.Applications.Unity.ResolveEventArgs;

namespace EVTARA.FIT.Applications
{
    public static class CATUnityExtensions
    {
        /// <summary>
        /// The container that holds the object as a registered instance (see
        /// <see cref="CATContainerExtension.ContainerFromObject"/>); null when none does.
        /// </summary>
        public static IUnityContainer ContainerFromObject(this object obj)
        {
            return CATContainerExtension.ContainerFromObject(obj);
        }

        /// <summary>
        /// The static constructor runs before any member is used, so queued callbacks always have
        /// these handlers attached.
        /// </summary>
        static CATUnityExtensions()
        {
            CATContainerExtension.BuildUpCompleted += new Action<ResolveEventArgs>(OnBuildUpCompleted);
            CATContainerExtension.InstanceRegistered += new Action<InstanceRegisteredEventArgs>(OnInstanceRegistered);
            _PendingResolveCallbacks = new Dictionary<int, ResolveCallbackEntry>();
        }

        /// <summary>
        /// The key is the requested type's hash XOR the name's hash (0 for null) XOR the
        /// container's hash, the same formula ResolveExistingOrCallBack uses. Using the original
        /// build key means a callback queued for an interface fires when that interface is resolved
        /// and receives the built object. The entry is then removed, so its callbacks run once.
        /// </summary>
        private static void OnBuildUpCompleted(ResolveEventArgs e)
        {
            var instance = e.BuilderContext.Existing;
            var name = e.BuilderContext.OriginalBuildKey.Name;
            var type = e.BuilderContext.OriginalBuildKey.Type;
            var hash = (type != null ? type.GetHashCode() : 0) ^ (name != null ? name.GetHashCode() : 0) ^ e.Container.GetHashCode();
            if (_PendingResolveCallbacks.ContainsKey(hash))
            {
                _PendingResolveCallbacks[hash].DoCallback(instance);
                _PendingResolveCallbacks.Remove(hash);
            }
        }

        /// <summary>
        /// Uses the same key for RegisterInstance, so registering an instance under the awaited
        /// type, name and container completes its callbacks with that instance.
        /// </summary>
        private static void OnInstanceRegistered(InstanceRegisteredEventArgs e)
        {
            var instance = e.Instance;
            var name = e.Name;
            var type = e.RegisteredType;
            var hash = (type != null ? type.GetHashCode() : 0) ^ (name != null ? name.GetHashCode() : 0) ^ e.Container.GetHashCode();
            if (_PendingResolveCallbacks.ContainsKey(hash))
            {
                _PendingResolveCallbacks[hash].DoCallback(instance);
                _PendingResolveCallbacks.Remove(hash);
            }
        }

        /// <summary>
        /// Only stores what is assigned; Root computes the top of a parent chain instead.
        /// </summary>
        public static IUnityContainer RootContainer
        {
            get
            {
                return Container;
            }

            set
            {
                Container = value;
            }
        }

        public static int GetContainerIndex(this IUnityContainer container)
        {
            return CATContainerExtension.GetContainerIndex(container);
        }

        /// <summary>
        /// The collection lives in the container, registered under a name built from this class
        /// name and typeof(T).Name, e.g. CATUnityExtensions.Collection&lt;Foo&gt; for T = Foo. The
        /// first call creates and registers it with a hierarchical lifetime; later calls resolve it
        /// and append.
        /// </summary>
        public static void AddInstance<T>(this IUnityContainer container, T instance)
        {
            string baseCollectionName = string.Format("{0}.Collection<{1}>", typeof(CATUnityExtensions).Name, typeof(T).Name);
            WeakReferenceCollection<T> collection;
            if (!container.IsRegistered<WeakReferenceCollection<T>>(baseCollectionName))
            {
                collection = new WeakReferenceCollection<T>();
                container.RegisterInstance<WeakReferenceCollection<T>>(baseCollectionName, collection, new HierarchicalLifetimeManager());
            }
            else
                collection = container.Resolve<WeakReferenceCollection<T>>(baseCollectionName);
            collection.Add(instance);
        }

        /// <summary>
        /// Does nothing when no collection was created for T.
        /// </summary>
        public static void RemoveInstance<T>(this IUnityContainer container, T instance)
        {
            string baseCollectionName = string.Format("{0}.Collection<{1}>", typeof(CATUnityExtensions).Name, typeof(T).Name);
            if (container.IsRegistered<WeakReferenceCollection<T>>(baseCollectionName))
            {
                var collection = container.Resolve<WeakReferenceCollection<T>>(baseCollectionName);
                collection.Remove(instance);
            }
        }

        /// <summary>
        /// Returns the stored collection itself, so later AddInstance calls show up in it; the
        /// result is empty when no collection exists.
        /// </summary>
        public static IEnumerable<T> Instances<T>(this IUnityContainer container)
        {
            string baseCollectionName = string.Format("{0}.Collection<{1}>", typeof(CATUnityExtensions).Name, typeof(T).Name);
            if (container.IsRegistered<WeakReferenceCollection<T>>(baseCollectionName))
            {
                var collection = container.Resolve<WeakReferenceCollection<T>>(baseCollectionName);
                return collection;
            }
            return Enumerable.Empty<T>();
        }

        /// <summary>
        /// Nulls the value of every registration whose lifetime manager holds this exact instance.
        /// The registrations stay, so the next Resolve of a container-controlled one builds a new
        /// object.
        /// </summary>
        public static bool ClearInstance(this IUnityContainer container, object instance)
        {
            foreach (var lifetime in container.Registrations.Where(r => r.LifetimeManager != null && r.LifetimeManager.GetValue() == instance).Select(r => r.LifetimeManager))
            {
                lifetime.SetValue(null);
            }
            return false;
        }

        /// <summary>
        /// A container without a parent is its own root.
        /// </summary>
        public static IUnityContainer Root(this IUnityContainer container)
        {
            IUnityContainer root = container;
            while (root.Parent != null)
                root = root.Parent;
            return root;
        }

        /// <summary>
        /// Unity refuses one lifetime manager for two registrations, so a second manager of the
        /// same type is built for the TInterface mapping. The lifetime type therefore needs a
        /// public parameterless constructor, or GetConstructor returns null and Invoke throws.
        /// </summary>
        public static void RegisterInterfaceHub<TInterface, THub>(this IUnityContainer container, LifetimeManager lifetime)
            where TInterface : class
            where THub : IInterfaceHub<TInterface>, TInterface
        {
            container.RegisterType<IInterfaceHub<TInterface>, THub>(lifetime);
            lifetime = lifetime.GetType().GetConstructor(new Type[] { }).Invoke(new object[] { }) as LifetimeManager;
            container.RegisterType<TInterface, THub>(lifetime);
        }

        /// <summary>
        /// Any exception from resolving or using the hub, such as no hub being registered, falls
        /// back to registering impl as the default TInterface instance.
        /// </summary>
        public static void AddImplementation<TInterface>(this IUnityContainer container, TInterface impl) where TInterface : class
        {
            try
            {
                var hub = container.Resolve<IInterfaceHub<TInterface>>();
                hub.AddImplementation(impl);
            }
            catch
            {
                container.RegisterInstance<TInterface>(impl);
            }
        }

        /// <summary>
        /// Without a hub, clears only the first TInterface registration whose lifetime manager
        /// holds impl.
        /// </summary>
        public static void RemoveImplementation<TInterface>(this IUnityContainer container, TInterface impl) where TInterface : class
        {
            try
            {
                var hub = container.Resolve<IInterfaceHub<TInterface>>();
                hub.RemoveImplementation(impl);
            }
            catch
            {
                var reg = container.Registrations.Where(r => r.RegisteredType == typeof(TInterface) && r.LifetimeManager != null && r.LifetimeManager.GetValue() == impl).FirstOrDefault();
                if (reg != null)
                {
                    reg.LifetimeManager.SetValue(null);
                }
            }
        }


        /// <summary>
        /// Same pattern and parameterless-constructor requirement as RegisterInterfaceHub.
        /// </summary>
        public static void RegisterInterfaceSwitch<TInterface, TSwitch>(this IUnityContainer container, LifetimeManager lifetime)
            where TInterface : class
            where TSwitch : IInterfaceSwitch<TInterface>, TInterface
        {
            container.RegisterType<IInterfaceSwitch<TInterface>, TSwitch>(lifetime);
            lifetime = lifetime.GetType().GetConstructor(new Type[] { }).Invoke(new object[] { }) as LifetimeManager;
            container.RegisterType<TInterface, TSwitch>(lifetime);
        }

        /// <summary>
        /// Falls back like AddImplementation when no switch resolves.
        /// </summary>
        public static void SetImplementation<TInterface>(this IUnityContainer container, TInterface impl) where TInterface : class
        {
            try
            {
                var hub = container.Resolve<IInterfaceSwitch<TInterface>>();
                hub.SetImplementation(impl);
            }
            catch
            {
                container.RegisterInstance<TInterface>(impl);
            }
        }

        public static T ResolveExisting<T>(this IUnityContainer container)
        {
            return ResolveExisting<T>(container, null);
        }

        public static T ResolveExisting<T>(this IUnityContainer container, string name)
        {
            bool success;
            return ResolveExisting<T>(container, name, out success);
        }

        /// <summary>
        /// Builds nothing: it reads values already held by the lifetime managers of registrations
        /// with exactly type T and this name, where null means the default registration. Null
        /// values are skipped, and success tells a miss apart from a returned default(T).
        /// </summary>
        private static T ResolveExisting<T>(IUnityContainer container, string name, out bool success)
        {
            var matchingInstances = (from r in container.Registrations
                                               where r.RegisteredType == typeof(T) && r.Name == name && r.LifetimeManager != null
                                               let instance = r.LifetimeManager.GetValue()
                                               where instance != null
                                               select instance).OfType<T>();
            success = matchingInstances.Count() > 0;
            return matchingInstances.FirstOrDefault(); 
        }

        public static T ResolveExistingOrCallBack<T>(this IUnityContainer container, Action<T> callback)
        {
            return ResolveExistingOrCallBack<T>(container, null, callback);            
        }

        /// <summary>
        /// When nothing exists yet, it returns default(T) and queues the callback, which a later
        /// build-up or instance registration with the same type, name and container runs once.
        /// Example: with no IShell yet, ResolveExistingOrCallBack&lt;IShell&gt;(c, cb) returns
        /// null, and a later c.RegisterInstance&lt;IShell&gt;(shell) calls cb(shell).
        /// </summary>
        public static T ResolveExistingOrCallBack<T>(this IUnityContainer container, string name, Action<T> callback)
        { 
            bool success;
            T result = ResolveExisting<T>(container, name, out success);
            if (!success)
            { 
                // Must match the key formula in OnBuildUpCompleted and OnInstanceRegistered.
                var hash = typeof(T).GetHashCode() ^ (name != null ? name.GetHashCode() : 0) ^ container.GetHashCode();
                var entry = _PendingResolveCallbacks.Get(hash);
                if (entry == null)
                {
                    entry = new ResolveCallbackEntry(hash);
                    _PendingResolveCallbacks.Add(hash, entry);
                }
                // Callbacks for one key accumulate in a single entry.
                entry.Callbacks.Add(new WeakDelegateReference(callback)); 
            }
            else
            {
                if (callback != null)
                    callback(result);
            }
            return result;
        } 

        /// <summary>
        /// Only ResolutionFailedException becomes default(T); any other exception propagates.
        /// </summary>
        public static T TryResolve<T>(this IUnityContainer container, string name)            
        {
            T result = default(T);
            try
            {
                result = container.Resolve<T>(name);
            }
            catch (ResolutionFailedException)
            { }
            return result;
        }

        private class ResolveCallbackEntry
        {
            public ResolveCallbackEntry(int id)
            {
                ID = id;
                Callbacks = new List<WeakDelegateReference>();
            }

            public int ID { get; private set; }
            public List<WeakDelegateReference> Callbacks { get; private set; }

            /// <summary>
            /// Each reference whose Target is null is skipped; DynamicInvoke passes item as the
            /// only argument.
            /// </summary>
            public void DoCallback(object item)
            {
                foreach (var callback in this.Callbacks)
                {
                    Delegate strongDelegate = callback.Target;
                    if (strongDelegate != null)
                    {
                        strongDelegate.DynamicInvoke(item);
                    }
                }
            }

        }
        
        private static IUnityContainer Container;

        /// <summary>
        /// One dictionary shared by all containers, keyed by the type, name and container hash.
        /// </summary>
        private static Dictionary<int, ResolveCallbackEntry> _PendingResolveCallbacks;

    }
}
