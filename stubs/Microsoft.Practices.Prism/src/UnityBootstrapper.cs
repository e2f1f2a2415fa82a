// Stand-in for Prism 4's Unity integration (Microsoft.Practices.Prism.UnityExtensions): the bootstrapper that
// makes the container, registers the Prism services and the service locator and creates the shell, plus
// TryResolve helpers and the IServiceLocator adapter over the container (CommonServiceLocator package).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;

namespace Microsoft.Practices.Prism.UnityExtensions
{
    public abstract class UnityBootstrapper
    {
        bool _useDefaultConfiguration = true;

        public IUnityContainer Container { get; protected set; }

        protected DependencyObject Shell { get; set; }

        public void Run()
        {
            Run(true);
        }

        /// <summary>
        /// Makes and configures the container, sets the service locator, then creates and initialises the shell.
        /// </summary>
        public virtual void Run(bool runWithDefaultConfiguration)
        {
            _useDefaultConfiguration = runWithDefaultConfiguration;
            Container = CreateContainer();
            if (Container == null) throw new InvalidOperationException("The IUnityContainer is required and cannot be null.");
            ConfigureContainer();
            ConfigureServiceLocator();
            Shell = CreateShell();
            if (Shell != null)
            {
                RegionManager.SetRegionManager(Shell, Container.Resolve<IRegionManager>());
                InitializeShell();
            }
        }

        protected virtual IUnityContainer CreateContainer()
        {
            return new UnityContainer();
        }

        /// <summary>
        /// With the default configuration, registers the service locator, the event
        /// aggregator and the region manager as single instances, unless already registered.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            if (_useDefaultConfiguration)
            {
                RegisterTypeIfMissing(typeof(IServiceLocator), typeof(UnityServiceLocatorAdapter), true);
                RegisterTypeIfMissing(typeof(IEventAggregator), typeof(EventAggregator), true);
                RegisterTypeIfMissing(typeof(IRegionManager), typeof(RegionManager), true);
            }
        }

        protected void RegisterTypeIfMissing(Type fromType, Type toType, bool registerAsSingleton)
        {
            if (Container.IsRegistered(fromType)) return;
            if (registerAsSingleton) Container.RegisterType(fromType, toType, new ContainerControlledLifetimeManager());
            else Container.RegisterType(fromType, toType);
        }

        protected virtual void ConfigureServiceLocator()
        {
            ServiceLocator.SetLocatorProvider(() => Container.Resolve<IServiceLocator>());
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }
    }

    /// <summary>
    /// The service locator over a Unity container.
    /// </summary>
    public class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        readonly IUnityContainer _container;

        public UnityServiceLocatorAdapter(IUnityContainer unityContainer)
        {
            _container = unityContainer;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _container.Registrations.Where(r => r.RegisteredType == serviceType && r.Name != null)
                .Select(r => _container.Resolve(serviceType, r.Name)).ToList();
        }
    }

    public static class UnityContainerHelper
    {
        /// <summary>
        /// Resolves the type, or returns null when the container cannot.
        /// </summary>
        public static T TryResolve<T>(this IUnityContainer container) where T : class
        {
            return TryResolve(container, typeof(T)) as T;
        }

        public static object TryResolve(this IUnityContainer container, Type typeToResolve)
        {
            try
            {
                return container.Resolve(typeToResolve);
            }
            catch
            {
                return null;
            }
        }
    }
}
