using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Microsoft.Practices.Unity.ObjectBuilder;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Applications.Unity
{
    /// <summary>
    /// EVTARA Commercial Aerospace Unity container extension. The purpose of the extension is to keep track
    /// instance resolution and object build-up starting from a root container.
    /// </summary>
    public class CATContainerExtension : UnityContainerExtension, IDisposable
    {
        // This class raises events globally. Events raised by this class are relative to the given
        // container. Parent containers and child containers will each have their own instance of this
        // class and their own stream of events. In during resolution and build-up, the containers
        // call into each other in unpredictable ways, so this is implemented using global events.
        // It is unlikely that more than one container tree will be resolving and building-up at the
        // same time, but global events are implemented anyway.
        //
        // Subscriptions are encouraged on the generic event, but per-container subscriptions are allowed.
        //
        // Event details:
        // BuildUpCompleted - This event is raised when the build-up of an object completes. This occurs
        //  after the object and all of its dependencies are built-up and injected. See InstanceRegistered
        //  below for additional details.
        //
        // ChildContainerCreated - This event is raised when a child container is created via CreateChildContainer
        //  on any container in the container tree.
        //
        // ConstructorCompleted - This event is raised when the constructor of an object completes building an object.
        //  At this point the required dependencies to construct the object have been satisfied. Dependencies to fulfill
        //  the remaining injection requirements may or may not have been built-up.
        //
        // InstanceRegistered - This event is generated when a new instance is registered in the container. The event
        //  will include the container which was used to register the instance. In a parent/child container hierarchy,
        //  instance registration may occur in a child container and be visible to the parent container as well.
        //  This brings the container error handling into question when BuildUpCompleted is acted upon since the object
        //  is actually registered with a child container but the error will be reported to a parent container.
        //  CATContainerExtension.GetContainerIndex() may be sufficient to sort out the sources of the errors.
        //
        // PreviewResolve - This event is raised when the resolution of an object begins. The event occurs both for
        //  registered instances and since that may lead to build-up when no an instance is not already registered.
        //

        public static event Action<ResolveEventArgs> PreviewResolve
        {
            add { _PreviewResolveEvent.Subscribe(value); }
            remove { _PreviewResolveEvent.Unsubscribe(value); }
        }

        public static event Action<ResolveEventArgs> BuildUpCompleted
        {
            add { _BuildUpCompletedEvent.Subscribe(value, false); }
            remove { _BuildUpCompletedEvent.Unsubscribe(value); }
        }

        public static event Action<IUnityContainer> ChildContainerCreated
        {
            add { _ChildContainerCreated.Subscribe(value, false); }
            remove { _ChildContainerCreated.Unsubscribe(value); }
        }

        public static event Action<ResolveEventArgs> ConstructorCompleted
        {
            add { _ConstructorCompletedEvent.Subscribe(value, false); }
            remove { _ConstructorCompletedEvent.Unsubscribe(value); }
        }

        public static event Action<InstanceRegisteredEventArgs> InstanceRegistered
        {
            add { _InstanceRegisteredEvent.Subscribe(value, false); }
            remove { _InstanceRegisteredEvent.Unsubscribe(value); }
        }

        static WeakReferenceCollection<IUnityContainer> _AllContainers = new WeakReferenceCollection<IUnityContainer>();

        static CompositePresentationEvent<ResolveEventArgs> _BuildUpCompletedEvent = new CompositePresentationEvent<ResolveEventArgs>();

        static CompositePresentationEvent<ResolveEventArgs> _PreviewResolveEvent = new CompositePresentationEvent<ResolveEventArgs>();

        static CompositePresentationEvent<IUnityContainer> _ChildContainerCreated = new CompositePresentationEvent<IUnityContainer>();

        static CompositePresentationEvent<ResolveEventArgs> _ConstructorCompletedEvent = new CompositePresentationEvent<ResolveEventArgs>();

        static CompositePresentationEvent<InstanceRegisteredEventArgs> _InstanceRegisteredEvent = new CompositePresentationEvent<InstanceRegisteredEventArgs>();

        static Dictionary<int, WeakReference> _ContainerMap = new Dictionary<int, WeakReference>();

        static WeakReferenceCollection<CATContainerExtension> _MyExtensions = new WeakReferenceCollection<CATContainerExtension>();

        static Dictionary<int, int> _ContainerIndexMap = new Dictionary<int, int>();

        static int _NextContainerIndex = 0;

        public static ILogger Logger { get; set; }

        public CATContainerExtension()
            : this("[no-name]")
        {
        }

        public CATContainerExtension(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Used only for containers added by CreateChildContainer; non-root extensions register no
        /// builder strategies, so the root's strategies alone maintain the resolve stacks and
        /// events.
        /// </summary>
        CATContainerExtension(bool isRoot)
            : this("[no-name]")
        {
            _isRootExtension = false;
        }

        protected override void Initialize()
        {
            Context.ChildContainerCreated += Context_ChildContainerCreated;
            Context.RegisteringInstance += Context_RegisteringInstance;

            // Each container is tracked in three places: the weak container list, a debug index
            // keyed by hash code, and a map from its policy list hash back to the container, which
            // lets a builder context find its container.
            _AllContainers.Add(Container);
            // Dictionary.Add throws if two containers share a hash code, and the same is true for
            // the policy map below.
            _ContainerIndexMap.Add(Container.GetHashCode(), _NextContainerIndex++);
            _ContainerMap.Add(Context.Policies.GetHashCode(), new WeakReference(Container));

            if (_isRootExtension)
            {
                // UnityBuildStage is an enum. Enumeratate each of the values and register a builder strategy
                // for each to intercept/monitor the Unity container operation.
                int stageCount = Enum.GetValues(typeof(UnityBuildStage)).Length;
                // Casting 0..count-1 to UnityBuildStage assumes the enum values are contiguous
                // from zero.
                for (int i = 0; i < stageCount; ++i)
                {
                    Context.Strategies.Add(new CATBuilderStrategy(this, (UnityBuildStage)i), (UnityBuildStage)i);
                }
            }

            // Guarded so the same extension is listed once in _MyExtensions.
            if (!_MyExtensions.Contains(this))
            {
                _MyExtensions.Add(this);
            }
        }

        /// <summary>
        /// Disposes all CATContainerExtension instances. This method should only be called during application shutdown.
        /// </summary>
        public static void DisposeAll()
        {
            // The static state is set to null at the end, so a second call returns here.
            if (_AllContainers == null) return;

            foreach (IUnityContainer c in _AllContainers)
            {
                c.Dispose();
            }

            _AllContainers.Clear();
            _MyExtensions.Clear();

            // After this the static event add and remove accessors and Publish calls would
            // dereference null, so no subscription or resolution may happen after DisposeAll.
            _BuildUpCompletedEvent = null;
            _PreviewResolveEvent = null;
            _ChildContainerCreated = null;
            _ConstructorCompletedEvent = null;
            _InstanceRegisteredEvent = null;

            _ContainerMap.Clear();

            _ContainerMap = null;
            _MyExtensions = null;
            _AllContainers = null;
        }

        void Context_ChildContainerCreated(object sender, ChildContainerCreatedEventArgs e)
        {
            // Passing false selects the private non-root constructor, so the child gets tracking
            // without duplicate strategies.
            e.ChildContainer.AddExtension(new CATContainerExtension(false));
            _ChildContainerCreated.Publish(e.ChildContainer);
        }

        void Context_RegisteringInstance(object sender, RegisterInstanceEventArgs e)
        {
            InstanceRegisteredEventArgs args = new InstanceRegisteredEventArgs(Container, e.Instance, e.RegisteredType, e.Name, e.LifetimeManager);
            _InstanceRegisteredEvent.Publish(args);
        }

        public static IUnityContainer ContainerFromObject(object obj)
        {
            foreach (IUnityContainer container in _AllContainers)
            {
                // Compares by reference against each lifetime manager's current value; the first
                // container in _AllContainers order that holds the object wins.
                IEnumerable<ContainerRegistration> registrations = container.Registrations.Where(
                    r =>
                    {
                        if (r.LifetimeManager != null)
                        {
                            if (r.LifetimeManager.GetValue() == obj) return true;
                        }
                        return false;
                    });

                if (registrations.FirstOrDefault() != null)
                {
                    return container;
                }
            }

            return null;
        }

        public static IEnumerable<IUnityContainer> Containers
        {
            get
            {
                // A copy, so callers can enumerate while containers are added or removed.
                WeakReferenceCollection<IUnityContainer> containers = new WeakReferenceCollection<IUnityContainer>();
                containers.AddRange(_AllContainers);
                return containers;
            }
        }

        public static int GetContainerIndex(IUnityContainer container)
        {
            // Container unique identifyer. Used primarily for debugging.
            int index = -1;
            // The index map is keyed by hash code, so two containers with equal hashes would share
            // an entry; -1 means unknown.
            int hash = MiscUtils.TryGetHashCode(container);

            if (_ContainerIndexMap.ContainsKey(hash)) index = _ContainerIndexMap[hash];

            return index;
        }

        public static void PrintObjectCounts(IUnityContainer container)
        {
            IEnumerable<object> objs = GetRegistrationObjectsExclusive(container);

            // Grouped by friendly type name; for example objects of types A, A, B print "Total
            // object count: 3", then "A: 2" and "B: 1".
            var names = objs.Select(o => o.GetType().GenericFriendlyName()).Distinct().OrderBy(s => s);
            var dict = objs.ToLookup(o => o.GetType().GenericFriendlyName());

            int count = objs.Count();
            Console.WriteLine("Total object count: " + count.ToString());
            foreach (string s in names)
            {
                Console.WriteLine("    {0}: {1}", s, dict[s].Count());
            }
        }

        public static IEnumerable<object> GetLifetimeObjectsExclusive(IUnityContainer container)
        {
            IEnumerable<object> containerObjects = GetLifetimeObjects(container);

            // Root: removes objects that also appear in direct children. Child: removes objects
            // also held by its direct parent. Only one level is examined either way.
            if (container.Parent == null)
            {
                // This is the root container - subtract out any child container objects
                var childContainers = _AllContainers.Where(c => c.Parent == container);

                foreach (IUnityContainer childContainer in childContainers)
                {
                    containerObjects = containerObjects.Except(GetLifetimeObjects(childContainer));
                }
            }
            else
            {
                containerObjects = containerObjects.Except(GetLifetimeObjects(container.Parent));
            }

            return containerObjects;
        }

        public static IEnumerable<object> GetLifetimeObjects(IUnityContainer container)
        {
            IEnumerable<object> lifetimeObjects = Enumerable.Empty<object>();
            ExtensionContext context = GetContext(container);
            if (context != null && context.Lifetime != null)
            {
                // Types whose namespace contains "Settings" are left out of the counts. Namespace
                // is null for types in the global namespace, and Contains would then throw.
                lifetimeObjects = context.Lifetime.OfType<LifetimeManager>()
                    .Select(ltm => ltm.GetValue())
                    .Where(o => o != null && !o.GetType().Namespace.Contains("Settings"))
                    .Distinct()
                    ;
            }
            return lifetimeObjects;
        }

        public static IEnumerable<object> GetRegistrationObjectsExclusive(IUnityContainer container)
        {
            IEnumerable<object> containerObjects = GetRegistrationObjects(container);

            if (container.Parent == null)
            {
                // This is the root container - subtract out any child container objects
                var childContainers = _AllContainers.Where(c => c.Parent == container);

                foreach (IUnityContainer childContainer in childContainers)
                {
                    // Subtracts only child objects not already in the root, which leaves shared
                    // objects counted in the root.
                    var childObjects = GetRegistrationObjects(childContainer).Except(containerObjects).ToArray();
                    containerObjects = containerObjects.Except(childObjects);
                }
            }
            else
            {
                containerObjects = containerObjects.Except(GetRegistrationObjects(container.Parent));
            }

            return containerObjects;
        }

        public static IEnumerable<object> GetRegistrationObjects(IUnityContainer container)
        {
            IEnumerable<object> objs = Enumerable.Empty<object>();
            if (container != null && container.Registrations != null)
            {
                objs = container.Registrations
                    .Where(r => r.LifetimeManager != null)
                    .Select(r => r.LifetimeManager.GetValue())
                    .Where(o => o != null && !o.GetType().Namespace.Contains("Settings"))
                    .Distinct()
                    ;
            }
            return objs;
        }

        public static bool IsResolving(IUnityContainer container, Type t, string name)
        {
            Stack<IBuilderContext> stack;
            // Matches any entry on this container's resolve stack whose requested type is the same
            // as t or a base of t, with the same name; null names match only null.
            if (_resolveStackMap.TryGetValue(container.GetHashCode(), out stack) &&
                stack.FirstOrDefault(context => context.OriginalBuildKey.Type.IsAssignableFrom(t) && context.OriginalBuildKey.Name == name) != null)
            {
                return true;
            }

            return false;
        }

        static IUnityContainer ContainerFromBuilderContext(IBuilderContext context)
        {
            IUnityContainer container = null;
            if (context.PersistentPolicies != null)
            {
                // Policies are compared by hash code, the same key stored in Initialize; a dead
                // weak reference is removed so the map does not keep growing.
                int hash = context.PersistentPolicies.GetHashCode();
                if (_ContainerMap.ContainsKey(hash))
                {
                    WeakReference wr = _ContainerMap[hash];
                    if (wr.IsAlive)
                    {
                        container = wr.Target as IUnityContainer;
                    }
                    else
                    {
                        _ContainerMap.Remove(hash);
                    }
                }
            }

            return container;
        }

        public static ExtensionContext GetContext(IUnityContainer container)
        {
            foreach (CATContainerExtension extension in _MyExtensions)
            {
                if (extension.Container == container)
                {
                    return extension.Context;
                }
            }

            return null;
        }

        void OnBuilderStrategyPreBuildUp(IBuilderContext context, UnityBuildStage stage)
        {
            // Setup is the first stage and the last one to unwind, so a context is pushed here and
            // popped in PostBuildUp at Setup.
            if (stage == UnityBuildStage.Setup)
            {
                var stack = GetOrCreateStack(context);
                // The depth before the push is what the recoverer restores to if build-up throws,
                // so frames opened by the failed build are discarded.
                int depth = stack.Count;
                stack.Push(context);
                context.RecoveryStack.Add(new ExceptionRecoverer(this, context, depth));

                IUnityContainer container = ContainerFromBuilderContext(context);

                RaisePreviewResolveEvent(this, new ResolveEventArgs(context, container));

                if ((Logger != null) && Logger.IsFineTraceEnabled)
                {
                    int index = GetContainerIndex(container);

                    Type type = context.OriginalBuildKey.Type;
                    // Logging only traces this application's own types, and skips event and logger
                    // types.
                    if (type.Namespace.StartsWith("EVTARA.FIT") && !type.Name.StartsWith("IEvent") && !type.Name.StartsWith("ILogger"))
                    {
                        string strType = "[" + type.Name;
                        if (!string.IsNullOrEmpty(context.OriginalBuildKey.Name))
                        {
                            strType += ", \"" + context.OriginalBuildKey.Name + "\"";
                        }
                        strType += "]";
                        Logger.FineTrace("Container {0}: Push {1}, stack depth {2}", index, strType, stack.Count);
                    }
                }
            }
            else if (stage == UnityBuildStage.Creation)
            {
                // Construction completed - publish it here
                _ConstructorCompletedEvent.Publish(new ResolveEventArgs(context, ContainerFromBuilderContext(context)));
            }
        }

        Stack<IBuilderContext> GetOrCreateStack(IBuilderContext context)
        {
            IUnityContainer container = ContainerFromBuilderContext(context);
            if (container != null)
            {
                Stack<IBuilderContext> stack = null;

                if (!_resolveStackMap.ContainsKey(container.GetHashCode()))
                {
                    stack = new Stack<IBuilderContext>();
                    _resolveStackMap.Add(container.GetHashCode(), stack);
                }
                else
                {
                    stack = _resolveStackMap[container.GetHashCode()];
                }

                return stack;
            }
            else
            {
                // With no known container a new throwaway stack is returned, so pushes here are
                // not tracked and no later pop finds them.
                return new Stack<IBuilderContext>();
            }
        }

        Set<IBuilderContext> _buildCompletedContexts = new Set<IBuilderContext>();
        List<ResolveEventArgs> _pendingBuildUpCompleted = new List<ResolveEventArgs>();

        void OnBuilderStrategyPostBuildUp(IBuilderContext context, UnityBuildStage stage)
        {
            // Lifetime post build-up marks a context as having gone through full build-up, so a
            // cached instance returned earlier does not raise BuildUpCompleted.
            if (stage == UnityBuildStage.Lifetime)
            {
                _buildCompletedContexts.Add(context);
            }
            else if (stage == UnityBuildStage.Setup)
            {
                // Note that although resolution of the specified type and build-up of the entire dependency chain
                // is complete, 'BuildComplete' has not yet been set to true. This is necessary since the parent container
                // may not have created the instance that was originally requested, but it wants to be informed about
                // the completion.

                if (_buildCompletedContexts.Contains(context))
                {
                    _buildCompletedContexts.Remove(context);
                    IUnityContainer container = ContainerFromBuilderContext(context);
                    _pendingBuildUpCompleted.Add(new ResolveEventArgs(context, container));
                }

                // Take the context and stage - all of them - off of the current stack.
                Stack<IBuilderContext> stack = TryGetStack(context);
                if (stack.Count > 0)
                {
                    stack.Pop();

                    if ((Logger != null) && Logger.IsFineTraceEnabled)
                    {
                        int index = GetContainerIndex(ContainerFromBuilderContext(context));

                        Type type = context.OriginalBuildKey.Type;
                        if (type.Namespace.StartsWith("EVTARA.FIT") && !type.Name.StartsWith("IEvent") && !type.Name.StartsWith("ILogger"))
                        {
                            string strType = "[" + type.GenericFriendlyName();
                            if (!String.IsNullOrEmpty(context.OriginalBuildKey.Name))
                            {
                                strType += ", \"" + context.OriginalBuildKey.Name + "\"";
                            }
                            strType += "]";
                            Logger.FineTrace("Container {0}: Pop {1}, stack depth {2}", index, strType, stack.Count);
                        }
                    }
                }
                // Events are held back until the outermost resolution on this container ends, then
                // raised from last to first, so the outermost object is raised first and its
                // dependencies after it.
                if (stack.Count == 0)
                {
                    // Clearing here also drops any marks left from builds that threw before their
                    // Setup stage unwound.
                    _buildCompletedContexts.Clear();
                    var toRaise = _pendingBuildUpCompleted.ToList();
                    _pendingBuildUpCompleted.Clear();

                    for (int i = toRaise.Count - 1; i >= 0; --i)
                    {
                        RaiseBuildUpCompletedEvent(this, toRaise[i]);
                    }
                }
            }
        }

        Stack<IBuilderContext> TryGetStack(IBuilderContext context)
        {
            Stack<IBuilderContext> stack;
            IUnityContainer container = ContainerFromBuilderContext(context);

            if (container != null)
            {
                // A missing stack is replaced with an empty one that is not stored, so callers see
                // Count 0.
                if (!_resolveStackMap.TryGetValue(container.GetHashCode(), out stack))
                {
                    stack = new Stack<IBuilderContext>();
                }
            }
            else
            {
                stack = new Stack<IBuilderContext>();
            }
            return stack;
        }

        void RecoverFromException(IBuilderContext context, int recoverToStackDepth)
        {
            Stack<IBuilderContext> stack = TryGetStack(context);
            // Pops down to the depth saved when this context was pushed; if the stack is already
            // shorter, nothing is popped.
            while (stack.Count > recoverToStackDepth)
            {
                stack.Pop();
            }
        }

        static void RaisePreviewResolveEvent(object sender, ResolveEventArgs args)
        {
            _PreviewResolveEvent.Publish(args);
        }

        static void RaiseBuildUpCompletedEvent(object sender, ResolveEventArgs args)
        {
            _BuildUpCompletedEvent.Publish(args);
        }

        public void Dispose()
        {
            // Only unhooks context events; static registrations stay until DisposeAll.
            if (_disposed) return;

            _disposed = true;

            if (Context != null)
            {
                Context.ChildContainerCreated -= Context_ChildContainerCreated;
                Context.RegisteringInstance -= Context_RegisteringInstance;
            }
        }

        /// <summary>
        /// Static and keyed by container hash, so every extension in a tree shares the same stack
        /// for a given container.
        /// </summary>
        static Dictionary<int, Stack<IBuilderContext>> _resolveStackMap = new Dictionary<int, Stack<IBuilderContext>>();
        bool _isRootExtension = true;
        IBuilderContext _lastBuilderContext;
        string _name;
        bool _disposed;

        #region Nested Types

        class ResolveTrackingEntry
        {
            public IBuilderContext Context { get; set; }
            public bool BuildPerformed { get; set; }

            public ResolveTrackingEntry(IBuilderContext context)
            {
                Context = context;
            }
        }


        /// <summary>
        /// Added to Unity's recovery stack and called when a build throws, so the resolve stack
        /// stays balanced without the PostBuildUp pop.
        /// </summary>
        class ExceptionRecoverer : IRequiresRecovery
        {
            CATContainerExtension _parent;
            IBuilderContext _context;
            int _recoverToStackDepth;

            public ExceptionRecoverer(CATContainerExtension parent, IBuilderContext context, int recoverToStackDepth)
            {
                _parent = parent;
                _context = context;
                _recoverToStackDepth = recoverToStackDepth;
            }

            public void Recover()
            {
                _parent.RecoverFromException(_context, _recoverToStackDepth);
            }
        }

        /// <summary>
        /// One instance is added per build stage; it forwards pre and post build-up to the root
        /// extension along with its stage. Tear-down is not tracked.
        /// </summary>
        class CATBuilderStrategy : IBuilderStrategy
        {
            CATContainerExtension _parent;
            UnityBuildStage _stage;

            public CATBuilderStrategy(CATContainerExtension parent, UnityBuildStage stage)
            {
                _parent = parent;
                _stage = stage;
            }

            void IBuilderStrategy.PreBuildUp(IBuilderContext context)
            {
                _parent.OnBuilderStrategyPreBuildUp(context, _stage);
            }

            void IBuilderStrategy.PostBuildUp(IBuilderContext context)
            {
                _parent.OnBuilderStrategyPostBuildUp(context, _stage);
            }

            void IBuilderStrategy.PreTearDown(IBuilderContext context)
            {
            }

            void IBuilderStrategy.PostTearDown(IBuilderContext context)
            {
            }
        }

        #endregion
    }

    public class ResolveEventArgs : EventArgs
    {
        public ResolveEventArgs(IBuilderContext context, IUnityContainer container)
        {
            BuilderContext = context;
            Container = container;
        }
        public IBuilderContext BuilderContext { get; private set; }
        public IUnityContainer Container { get; private set; }
    }

    /// <summary>
    /// Adds the container whose registration event raised this, which may be a child of the
    /// container that later resolves the instance.
    /// </summary>
    public class InstanceRegisteredEventArgs : RegisterInstanceEventArgs
    {
        public InstanceRegisteredEventArgs(IUnityContainer container, object instance, Type registeredType, string name, LifetimeManager ltm)
            : base(registeredType, instance, name, ltm)
        {
            Container = container;
        }

        public IUnityContainer Container { get; private set; }
    }
}
