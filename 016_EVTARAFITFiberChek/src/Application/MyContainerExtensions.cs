namespace EVTARA.FIT.FiberChek.Application
{
    using System;
    using EVTARA.FIT.Applications.Unity;
    using Microsoft.Practices.Unity;

    /// <summary>
    /// Adds convenience methods to IUnityContainer.
    /// </summary>
    public static class MyContainerExtensions
    {
        /// <summary>
        /// Overloads RegisterType to instrument the registration so a Notification
        /// event can be raised when any instance is constructed.
        /// </summary>
        /// <param name="buildCompleteHandler">
        /// An action taking an object parameter called when any instances are constructed.
        /// </param>
        /// <param name="lifetimeManager">
        /// The lifetime manager to be used for this type mapping.
        /// </param>
        public static void RegisterType<TFrom, TTo>(this IUnityContainer container, Action<object> buildCompleteHandler, LifetimeManager lifetimeManager)
        {
            // The wrapper keeps the given lifetime manager's behaviour and adds the build-complete
            // callback; a null name registers the default mapping for TFrom.
            container.RegisterType(typeof(TFrom), typeof(TTo), null, new NotifyBuildCompleteLifetimeManager(buildCompleteHandler, lifetimeManager));
        }

        /// <summary>
        /// Overloads RegisterType to take an enum type instead of a LifetimeManager type.
        /// </summary>
        public static void RegisterType<TFrom, TTo>(this IUnityContainer container, LifetimeManagerType lifetimeMgrType)
        {
            // Stays null for an enum value with no case, so Unity applies its own default
            // lifetime.
            LifetimeManager lifetimeMgr = null;

            switch (lifetimeMgrType)
            {
                // Default shares the transient branch: a new instance on every Resolve.
                case LifetimeManagerType.Default:
                case LifetimeManagerType.Transient:
                    lifetimeMgr = new TransientLifetimeManager();
                    break;
                case LifetimeManagerType.ContainerControlled:
                    lifetimeMgr = new ContainerControlledLifetimeManager();
                    break;
                case LifetimeManagerType.ExteranllyControlled:
                    lifetimeMgr = new ExternallyControlledLifetimeManager();
                    break;
                // Throws before registering, so the container is left unchanged.
                case LifetimeManagerType.Heirarchical:
                    throw new NotImplementedException();
                case LifetimeManagerType.PerResolve:
                    lifetimeMgr = new PerResolveLifetimeManager();
                    break;
                case LifetimeManagerType.PerThread:
                    lifetimeMgr = new PerThreadLifetimeManager();
                    break;
            }

            container.RegisterType(typeof(TFrom), typeof(TTo), null, lifetimeMgr);
        }
    }
}
