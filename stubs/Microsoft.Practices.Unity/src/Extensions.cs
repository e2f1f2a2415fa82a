// Stand-in for Unity 2's extension hooks (Microsoft.Practices.Unity, Microsoft.Practices.Unity.ObjectBuilder):
// container extensions, the context they get, the build stages and the registration events.
using System;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity.ObjectBuilder;

namespace Microsoft.Practices.Unity.ObjectBuilder
{
    /// <summary>
    /// The stages of a build-up, in the order they run; the values are contiguous from zero.
    /// </summary>
    public enum UnityBuildStage
    {
        Setup,
        TypeMapping,
        Lifetime,
        PreCreation,
        Creation,
        Initialization,
        PostInitialization
    }
}

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Something added to a container that plugs into its build pipeline and events.
    /// </summary>
    public abstract class UnityContainerExtension
    {
        ExtensionContext _context;

        public IUnityContainer Container { get { return _context == null ? null : _context.Container; } }

        protected ExtensionContext Context { get { return _context; } }

        public void InitializeExtension(ExtensionContext context)
        {
            if (context == null) throw new ArgumentNullException("context");
            _context = context;
            Initialize();
        }

        protected abstract void Initialize();

        public virtual void Remove()
        {
        }
    }

    /// <summary>
    /// What a container shows its extensions.
    /// </summary>
    public class ExtensionContext
    {
        readonly UnityContainer _container;

        /// <summary>
        /// This stub makes the context a concrete class that hands each member straight on to the
        /// UnityContainer it wraps. In Unity, ExtensionContext is abstract, and the container
        /// supplies its own subclass.
        /// </summary>
        internal ExtensionContext(UnityContainer container)
        {
            _container = container;
        }

        public IUnityContainer Container { get { return _container; } }

        public StagedStrategyChain<UnityBuildStage> Strategies { get { return _container.StrategyChain; } }

        public IPolicyList Policies { get { return _container.PolicyList; } }

        public ILifetimeContainer Lifetime { get { return _container.LifetimeContainer; } }

        public event EventHandler<RegisterEventArgs> Registering
        {
            add { _container.RegisteringHandlers += value; }
            remove { _container.RegisteringHandlers -= value; }
        }

        public event EventHandler<RegisterInstanceEventArgs> RegisteringInstance
        {
            add { _container.RegisteringInstanceHandlers += value; }
            remove { _container.RegisteringInstanceHandlers -= value; }
        }

        public event EventHandler<ChildContainerCreatedEventArgs> ChildContainerCreated
        {
            add { _container.ChildContainerCreatedHandlers += value; }
            remove { _container.ChildContainerCreatedHandlers -= value; }
        }
    }

    public class RegisterEventArgs : EventArgs
    {
        public RegisterEventArgs(Type typeFrom, Type typeTo, string name, LifetimeManager lifetimeManager)
        {
            TypeFrom = typeFrom;
            TypeTo = typeTo;
            Name = name;
            LifetimeManager = lifetimeManager;
        }

        public Type TypeFrom { get; private set; }
        public Type TypeTo { get; private set; }
        public string Name { get; private set; }
        public LifetimeManager LifetimeManager { get; private set; }
    }

    public class RegisterInstanceEventArgs : EventArgs
    {
        public RegisterInstanceEventArgs(Type registeredType, object instance, string name, LifetimeManager lifetimeManager)
        {
            RegisteredType = registeredType;
            Instance = instance;
            Name = name;
            LifetimeManager = lifetimeManager;
        }

        public Type RegisteredType { get; private set; }
        public object Instance { get; private set; }
        public string Name { get; private set; }
        public LifetimeManager LifetimeManager { get; private set; }
    }

    public class ChildContainerCreatedEventArgs : EventArgs
    {
        public ChildContainerCreatedEventArgs(ExtensionContext childContext)
        {
            ChildContext = childContext;
        }

        public ExtensionContext ChildContext { get; private set; }

        public IUnityContainer ChildContainer { get { return ChildContext.Container; } }
    }

    /// <summary>
    /// One registration as <see cref="IUnityContainer.Registrations"/> lists it.
    /// </summary>
    public class ContainerRegistration
    {
        internal ContainerRegistration(Type registeredType, Type mappedToType, string name, LifetimeManager lifetimeManager)
        {
            RegisteredType = registeredType;
            MappedToType = mappedToType;
            Name = name;
            LifetimeManager = lifetimeManager;
        }

        public Type RegisteredType { get; private set; }
        public Type MappedToType { get; private set; }
        public string Name { get; private set; }
        public LifetimeManager LifetimeManager { get; private set; }
        public Type LifetimeManagerType { get { return LifetimeManager == null ? typeof(TransientLifetimeManager) : LifetimeManager.GetType(); } }
    }
}
