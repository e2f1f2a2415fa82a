// Stand-in for Unity 2's UnityContainerExtensions (Microsoft.Practices.Unity): the generic and shorter forms of
// RegisterType, RegisterInstance, Resolve and IsRegistered, all handing on to the IUnityContainer members.
using System;
using System.Linq;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Only these overloads exist here. Unity's extension methods such as ResolveAll, BuildUp,
    /// Teardown and AddNewExtension are absent, so calls to them do not compile against this stub.
    /// </summary>
    public static class UnityContainerExtensions
    {
        #region RegisterType

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(null, typeof(T), null, null, injectionMembers);
        }

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(null, typeof(T), null, lifetimeManager, injectionMembers);
        }

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, string name, params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(null, typeof(T), name, null, injectionMembers);
        }

        public static IUnityContainer RegisterType<T>(this IUnityContainer container, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(null, typeof(T), name, lifetimeManager, injectionMembers);
        }

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            return container.RegisterType(typeof(TFrom), typeof(TTo), null, null, injectionMembers);
        }

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            return container.RegisterType(typeof(TFrom), typeof(TTo), null, lifetimeManager, injectionMembers);
        }

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, string name, params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            return container.RegisterType(typeof(TFrom), typeof(TTo), name, null, injectionMembers);
        }

        public static IUnityContainer RegisterType<TFrom, TTo>(this IUnityContainer container, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            return container.RegisterType(typeof(TFrom), typeof(TTo), name, lifetimeManager, injectionMembers);
        }

        public static IUnityContainer RegisterType(this IUnityContainer container, Type t, params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(null, t, null, null, injectionMembers);
        }

        public static IUnityContainer RegisterType(this IUnityContainer container, Type t, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(null, t, null, lifetimeManager, injectionMembers);
        }

        public static IUnityContainer RegisterType(this IUnityContainer container, Type from, Type to, params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(from, to, null, null, injectionMembers);
        }

        public static IUnityContainer RegisterType(this IUnityContainer container, Type from, Type to, string name, params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(from, to, name, null, injectionMembers);
        }

        public static IUnityContainer RegisterType(this IUnityContainer container, Type from, Type to, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(from, to, null, lifetimeManager, injectionMembers);
        }

        #endregion

        #region RegisterInstance

        public static IUnityContainer RegisterInstance<TInterface>(this IUnityContainer container, TInterface instance)
        {
            return container.RegisterInstance(typeof(TInterface), null, instance, new ContainerControlledLifetimeManager());
        }

        public static IUnityContainer RegisterInstance<TInterface>(this IUnityContainer container, TInterface instance, LifetimeManager lifetimeManager)
        {
            return container.RegisterInstance(typeof(TInterface), null, instance, lifetimeManager);
        }

        public static IUnityContainer RegisterInstance<TInterface>(this IUnityContainer container, string name, TInterface instance)
        {
            return container.RegisterInstance(typeof(TInterface), name, instance, new ContainerControlledLifetimeManager());
        }

        public static IUnityContainer RegisterInstance<TInterface>(this IUnityContainer container, string name, TInterface instance, LifetimeManager lifetimeManager)
        {
            return container.RegisterInstance(typeof(TInterface), name, instance, lifetimeManager);
        }

        public static IUnityContainer RegisterInstance(this IUnityContainer container, Type t, object instance)
        {
            return container.RegisterInstance(t, null, instance, new ContainerControlledLifetimeManager());
        }

        public static IUnityContainer RegisterInstance(this IUnityContainer container, Type t, object instance, LifetimeManager lifetimeManager)
        {
            return container.RegisterInstance(t, null, instance, lifetimeManager);
        }

        public static IUnityContainer RegisterInstance(this IUnityContainer container, Type t, string name, object instance)
        {
            return container.RegisterInstance(t, name, instance, new ContainerControlledLifetimeManager());
        }

        #endregion

        #region Resolve

        public static T Resolve<T>(this IUnityContainer container, params ResolverOverride[] overrides)
        {
            return (T)container.Resolve(typeof(T), null, overrides);
        }

        public static T Resolve<T>(this IUnityContainer container, string name, params ResolverOverride[] overrides)
        {
            return (T)container.Resolve(typeof(T), name, overrides);
        }

        public static object Resolve(this IUnityContainer container, Type t, params ResolverOverride[] overrides)
        {
            return container.Resolve(t, null, overrides);
        }

        #endregion

        #region IsRegistered

        public static bool IsRegistered(this IUnityContainer container, Type typeToCheck)
        {
            return container.IsRegistered(typeToCheck, null);
        }

        public static bool IsRegistered(this IUnityContainer container, Type typeToCheck, string nameToCheck)
        {
            if (string.IsNullOrEmpty(nameToCheck)) nameToCheck = null;
            return container.Registrations.Any(r => r.RegisteredType == typeToCheck && r.Name == nameToCheck);
        }

        public static bool IsRegistered<T>(this IUnityContainer container)
        {
            return container.IsRegistered(typeof(T), null);
        }

        public static bool IsRegistered<T>(this IUnityContainer container, string nameToCheck)
        {
            return container.IsRegistered(typeof(T), nameToCheck);
        }

        #endregion

    }
}
