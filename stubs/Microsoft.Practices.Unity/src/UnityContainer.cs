// Stand-in for Unity 2's container (Microsoft.Practices.Unity.IUnityContainer, UnityContainer): registrations
// (named, open generic, type mappings), lifetime managers, constructor/property/method injection, resolver
// overrides, child containers and the extension pipeline, written from what this repository calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Unity.ObjectBuilder;

namespace Microsoft.Practices.Unity
{
    /// <summary>
    /// Unity's IUnityContainer also declares members such as BuildUp, Teardown, ResolveAll and
    /// RemoveAllExtensions, while this stub declares only these seven.
    /// </summary>
    public interface IUnityContainer : IDisposable
    {
        IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers);
        IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime);
        object Resolve(Type t, string name, params ResolverOverride[] resolverOverrides);
        IUnityContainer AddExtension(UnityContainerExtension extension);
        IUnityContainer Parent { get; }
        IUnityContainer CreateChildContainer();
        IEnumerable<ContainerRegistration> Registrations { get; }
    }

    /// <summary>
    /// The policies of one container. Lifetime managers and constructor choices are kept under the key of the
    /// type built (the mapped-to type), as in Unity 2, so two interfaces mapped to one type share its lifetime.
    /// </summary>
    internal class PolicyList : IPolicyList
    {
        public PolicyList(PolicyList parent)
        {
            ParentList = parent;
        }

        public PolicyList ParentList { get; private set; }
        public IPolicyList Parent { get { return ParentList; } }

        public readonly Dictionary<NamedTypeBuildKey, Type> Mappings = new Dictionary<NamedTypeBuildKey, Type>();
        public readonly Dictionary<NamedTypeBuildKey, LifetimeManager> Lifetimes = new Dictionary<NamedTypeBuildKey, LifetimeManager>();
        public readonly Dictionary<NamedTypeBuildKey, InjectionConstructor> Constructors = new Dictionary<NamedTypeBuildKey, InjectionConstructor>();
        public readonly List<NamedTypeBuildKey> Registered = new List<NamedTypeBuildKey>();

        /// <summary>
        /// Looks the key up here, then in the parents; <paramref name="local"/> says whether this list held it.
        /// </summary>
        public TValue Find<TValue>(Func<PolicyList, Dictionary<NamedTypeBuildKey, TValue>> select, NamedTypeBuildKey key, out bool local)
        {
            local = true;
            for (PolicyList list = this; list != null; list = list.ParentList, local = false)
            {
                TValue value;
                lock (list)
                {
                    if (select(list).TryGetValue(key, out value)) return value;
                }
            }
            local = false;
            return default(TValue);
        }
    }

    public class UnityContainer : IUnityContainer
    {
        readonly UnityContainer _parent;
        readonly PolicyList _policies;
        readonly LifetimeContainer _lifetime = new LifetimeContainer();
        readonly StagedStrategyChain<UnityBuildStage> _strategies;
        readonly List<UnityContainerExtension> _extensions = new List<UnityContainerExtension>();
        readonly ExtensionContext _context;
        bool _disposed;

        internal event EventHandler<RegisterEventArgs> RegisteringHandlers;
        internal event EventHandler<RegisterInstanceEventArgs> RegisteringInstanceHandlers;
        internal event EventHandler<ChildContainerCreatedEventArgs> ChildContainerCreatedHandlers;

        public UnityContainer() : this(null)
        {
        }

        UnityContainer(UnityContainer parent)
        {
            _parent = parent;
            _policies = new PolicyList(parent == null ? null : parent._policies);
            _strategies = new StagedStrategyChain<UnityBuildStage>(parent == null ? null : parent._strategies);
            _context = new ExtensionContext(this);
            // The chain holds only type mapping, lifetime and build-plan strategies. Unity's
            // default strategies also resolve an array type into all named registrations of its
            // element type, and this stub has no such step.
            if (parent == null)
            {
                // The container's own work; a child runs its parent's strategies, so only the root adds them.
                _strategies.Add(new TypeMappingStrategy(), UnityBuildStage.TypeMapping);
                _strategies.Add(new LifetimeStrategy(), UnityBuildStage.Lifetime);
                _strategies.Add(new BuildPlanStrategy(), UnityBuildStage.Creation);
            }
        }

        internal StagedStrategyChain<UnityBuildStage> StrategyChain { get { return _strategies; } }
        internal PolicyList PolicyList { get { return _policies; } }
        internal ILifetimeContainer LifetimeContainer { get { return _lifetime; } }

        public IUnityContainer Parent { get { return _parent; } }

        public IUnityContainer RegisterType(Type from, Type to, string name, LifetimeManager lifetimeManager, params InjectionMember[] injectionMembers)
        {
            if (to == null) throw new ArgumentNullException("to");
            if (from == null) from = to;
            if (!from.IsGenericTypeDefinition && !to.IsGenericTypeDefinition && !from.IsAssignableFrom(to))
            {
                throw new ArgumentException(string.Format("The type {0} cannot be assigned to variables of type {1}.", to, from));
            }
            var fromKey = new NamedTypeBuildKey(from, name);
            var toKey = new NamedTypeBuildKey(to, name);
            lock (_policies)
            {
                if (from != to) _policies.Mappings[fromKey] = to;
                else _policies.Mappings.Remove(fromKey);
                if (!_policies.Registered.Contains(fromKey)) _policies.Registered.Add(fromKey);
                if (lifetimeManager != null) SetLifetime(toKey, lifetimeManager);
                // Only InjectionConstructor members have an effect here: InjectionProperty,
                // InjectionMethod and InjectionFactory are passed in but ignored. Unity adds the
                // policies of every injection member given.
                foreach (var ctor in (injectionMembers ?? new InjectionMember[0]).OfType<InjectionConstructor>())
                {
                    _policies.Constructors[toKey] = ctor;
                }
            }
            var handler = RegisteringHandlers;
            if (handler != null) handler(this, new RegisterEventArgs(from, to, fromKey.Name, lifetimeManager));
            return this;
        }

        public IUnityContainer RegisterInstance(Type t, string name, object instance, LifetimeManager lifetime)
        {
            if (t == null) throw new ArgumentNullException("t");
            if (lifetime == null) lifetime = new ContainerControlledLifetimeManager();
            var key = new NamedTypeBuildKey(t, name);
            lock (_policies)
            {
                _policies.Mappings.Remove(key);
                if (!_policies.Registered.Contains(key)) _policies.Registered.Add(key);
                SetLifetime(key, lifetime);
            }
            lifetime.SetValue(instance);
            var handler = RegisteringInstanceHandlers;
            if (handler != null) handler(this, new RegisterInstanceEventArgs(t, instance, key.Name, lifetime));
            return this;
        }

        void SetLifetime(NamedTypeBuildKey key, LifetimeManager lifetime)
        {
            if (lifetime.InUse)
            {
                throw new InvalidOperationException("The lifetime manager is already registered. Lifetime managers cannot be reused, please create a new one.");
            }
            lifetime.InUse = true;
            _policies.Lifetimes[key] = lifetime;
            _lifetime.Add(lifetime);
        }

        public object Resolve(Type t, string name, params ResolverOverride[] resolverOverrides)
        {
            if (t == null) throw new ArgumentNullException("t");
            var context = new BuilderContext(this, new NamedTypeBuildKey(t, name), resolverOverrides ?? new ResolverOverride[0],
                new Dictionary<NamedTypeBuildKey, object>());
            try
            {
                return context.Build();
            }
            catch (Exception ex)
            {
                throw new ResolutionFailedException(t, name, ex.Message, ex);
            }
        }

        public IUnityContainer AddExtension(UnityContainerExtension extension)
        {
            if (extension == null) throw new ArgumentNullException("extension");
            lock (_extensions) _extensions.Add(extension);
            extension.InitializeExtension(_context);
            return this;
        }

        public IUnityContainer CreateChildContainer()
        {
            var child = new UnityContainer(this);
            _lifetime.Add(child);
            var handler = ChildContainerCreatedHandlers;
            if (handler != null) handler(this, new ChildContainerCreatedEventArgs(child._context));
            return child;
        }

        /// <summary>
        /// The registrations of this container and its parents; a child's registration hides its parent's.
        /// </summary>
        public IEnumerable<ContainerRegistration> Registrations
        {
            get
            {
                var keys = new List<NamedTypeBuildKey>();
                var chain = new List<PolicyList>();
                for (var list = _policies; list != null; list = list.ParentList) chain.Insert(0, list);
                foreach (var list in chain)
                {
                    lock (list) keys.AddRange(list.Registered.Where(k => !keys.Contains(k)));
                }
                var result = new List<ContainerRegistration>();
                foreach (var key in keys)
                {
                    bool local;
                    Type mapped = _policies.Find(l => l.Mappings, key, out local) ?? key.Type;
                    var lifetime = _policies.Find(l => l.Lifetimes, new NamedTypeBuildKey(mapped, key.Name), out local);
                    result.Add(new ContainerRegistration(key.Type, mapped, key.Name, lifetime));
                }
                return result;
            }
        }

        /// <summary>
        /// Disposes what the container owns (instances of container-controlled lifetimes, child containers) and
        /// the extensions that are disposable.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            if (_parent != null) _parent._lifetime.Remove(this);
            _lifetime.Dispose();
            UnityContainerExtension[] extensions;
            lock (_extensions)
            {
                extensions = _extensions.ToArray();
                _extensions.Clear();
            }
            foreach (var disposable in extensions.OfType<IDisposable>()) disposable.Dispose();
        }

        #region Build pipeline

        /// <summary>
        /// One build-up. Nested dependencies get a context of their own that shares the container, the
        /// overrides and the per-resolve values.
        /// </summary>
        class BuilderContext : IBuilderContext
        {
            readonly RecoveryStack _recovery = new RecoveryStack();

            public BuilderContext(UnityContainer container, NamedTypeBuildKey key, ResolverOverride[] overrides,
                Dictionary<NamedTypeBuildKey, object> perResolveValues)
            {
                Container = container;
                OriginalBuildKey = key;
                BuildKey = key;
                Overrides = overrides;
                PerResolveValues = perResolveValues;
            }

            public UnityContainer Container { get; private set; }
            public ResolverOverride[] Overrides { get; private set; }
            public Dictionary<NamedTypeBuildKey, object> PerResolveValues { get; private set; }
            public LifetimeManager LifetimeManager { get; set; }

            public object Existing { get; set; }
            public NamedTypeBuildKey OriginalBuildKey { get; private set; }
            public NamedTypeBuildKey BuildKey { get; set; }
            public bool BuildComplete { get; set; }
            public IPolicyList PersistentPolicies { get { return Container._policies; } }
            public ILifetimeContainer Lifetime { get { return Container._lifetime; } }
            public IRecoveryStack RecoveryStack { get { return _recovery; } }

            public object NewBuildUp(NamedTypeBuildKey newBuildKey)
            {
                return new BuilderContext(Container, newBuildKey, Overrides, PerResolveValues).Build();
            }

            /// <summary>
            /// Runs PreBuildUp of each strategy until one completes the build, then PostBuildUp of those run
            /// before it, last first. On failure the recovery stack is run.
            /// </summary>
            public object Build()
            {
                var strategies = Container._strategies.MakeStrategyChain();
                int i = 0;
                try
                {
                    for (; i < strategies.Count && !BuildComplete; ++i)
                    {
                        strategies[i].PreBuildUp(this);
                    }
                    if (BuildComplete) --i;
                    for (--i; i >= 0; --i)
                    {
                        strategies[i].PostBuildUp(this);
                    }
                    return Existing;
                }
                catch
                {
                    _recovery.ExecuteRecovery();
                    throw;
                }
            }

            /// <summary>
            /// The value for a dependency of the given type: an override if one applies, else resolved.
            /// </summary>
            public object ResolveDependency(Type type, string name, string parameterName)
            {
                if (parameterName != null)
                {
                    var parameterOverride = Overrides.OfType<ParameterOverride>().LastOrDefault(o => o.ParameterName == parameterName);
                    if (parameterOverride != null) return parameterOverride.Value;
                }
                var dependencyOverride = Overrides.OfType<DependencyOverride>().LastOrDefault(o => o.DependencyType == type);
                if (dependencyOverride != null) return dependencyOverride.Value;
                return NewBuildUp(new NamedTypeBuildKey(type, name));
            }
        }

        /// <summary>
        /// Maps the requested type to the registered one, open generic registrations included.
        /// </summary>
        class TypeMappingStrategy : BuilderStrategy
        {
            public override void PreBuildUp(IBuilderContext context)
            {
                var ctx = (BuilderContext)context;
                var key = context.BuildKey;
                bool local;
                Type mapped = ctx.Container._policies.Find(l => l.Mappings, key, out local);
                if (mapped == null && key.Type.IsGenericType)
                {
                    Type open = ctx.Container._policies.Find(l => l.Mappings,
                        new NamedTypeBuildKey(key.Type.GetGenericTypeDefinition(), key.Name), out local);
                    if (open != null) mapped = open.MakeGenericType(key.Type.GetGenericArguments());
                }
                if (mapped != null) context.BuildKey = new NamedTypeBuildKey(mapped, key.Name);
            }
        }

        /// <summary>
        /// Returns what the lifetime manager of the built type holds, or stores what was built in it.
        /// </summary>
        class LifetimeStrategy : BuilderStrategy
        {
            public override void PreBuildUp(IBuilderContext context)
            {
                var ctx = (BuilderContext)context;
                var key = context.BuildKey;
                if (key.Type == typeof(IUnityContainer) && key.Name == null)
                {
                    context.Existing = ctx.Container;
                    context.BuildComplete = true;
                    return;
                }

                var lifetime = FindLifetime(ctx, key);
                if (lifetime is PerResolveLifetimeManager)
                {
                    object perResolve;
                    if (ctx.PerResolveValues.TryGetValue(key, out perResolve))
                    {
                        context.Existing = perResolve;
                        context.BuildComplete = true;
                    }
                    ctx.LifetimeManager = lifetime;
                    return;
                }
                if (lifetime == null) return;

                object value = lifetime.GetValue();
                if (value != null)
                {
                    context.Existing = value;
                    context.BuildComplete = true;
                }
                ctx.LifetimeManager = lifetime;
            }

            public override void PostBuildUp(IBuilderContext context)
            {
                var ctx = (BuilderContext)context;
                if (ctx.LifetimeManager is PerResolveLifetimeManager)
                {
                    ctx.PerResolveValues[context.BuildKey] = context.Existing;
                }
                else if (ctx.LifetimeManager != null)
                {
                    ctx.LifetimeManager.SetValue(context.Existing);
                }
            }

            /// <summary>
            /// A hierarchical lifetime found in a parent is copied into the resolving container, which then
            /// keeps an instance of its own; an open generic's lifetime is copied for each closed type.
            /// </summary>
            static LifetimeManager FindLifetime(BuilderContext ctx, NamedTypeBuildKey key)
            {
                var policies = ctx.Container._policies;
                bool local;
                var lifetime = policies.Find(l => l.Lifetimes, key, out local);
                if (lifetime == null && key.Type.IsGenericType)
                {
                    var open = policies.Find(l => l.Lifetimes, new NamedTypeBuildKey(key.Type.GetGenericTypeDefinition(), key.Name), out local);
                    if (open != null)
                    {
                        lifetime = (LifetimeManager)Activator.CreateInstance(open.GetType());
                        ctx.Container.AddLifetime(key, lifetime);
                        local = true;
                    }
                }
                if (lifetime is HierarchicalLifetimeManager && !local)
                {
                    lifetime = new HierarchicalLifetimeManager();
                    ctx.Container.AddLifetime(key, lifetime);
                }
                return lifetime;
            }
        }

        void AddLifetime(NamedTypeBuildKey key, LifetimeManager lifetime)
        {
            lock (_policies)
            {
                LifetimeManager existing;
                if (_policies.Lifetimes.TryGetValue(key, out existing)) return;
                SetLifetime(key, lifetime);
            }
        }

        /// <summary>
        /// Constructs the object, then sets its [Dependency] properties and calls its [InjectionMethod] methods.
        /// </summary>
        class BuildPlanStrategy : BuilderStrategy
        {
            public override void PreBuildUp(IBuilderContext context)
            {
                var ctx = (BuilderContext)context;
                Type type = context.BuildKey.Type;
                if (context.Existing == null)
                {
                    context.Existing = Construct(ctx, type);
                }
                object target = context.Existing;

                foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    var attribute = (DependencyAttribute)Attribute.GetCustomAttribute(property, typeof(DependencyAttribute));
                    if (attribute == null || !property.CanWrite) continue;
                    // Only ParameterOverride and DependencyOverride are consulted in this stub, so
                    // a PropertyOverride does not change the injected value. Unity applies a
                    // PropertyOverride to the property it names.
                    property.SetValue(target, ctx.ResolveDependency(property.PropertyType, attribute.Name, null), null);
                }
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (!Attribute.IsDefined(method, typeof(InjectionMethodAttribute))) continue;
                    Invoke(() => method.Invoke(target, ResolveParameters(ctx, method.GetParameters(), null)));
                }
            }

            static object Construct(BuilderContext ctx, Type type)
            {
                if (type.IsInterface || type.IsAbstract || type.IsGenericTypeDefinition)
                {
                    throw new InvalidOperationException(string.Format(
                        "The current type, {0}, is an interface or abstract class and cannot be constructed. Are you missing a type mapping?", type));
                }
                bool local;
                var injection = ctx.Container._policies.Find(l => l.Constructors, ctx.BuildKey, out local);
                ConstructorInfo ctor;
                object[] values = null;
                var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
                if (injection != null)
                {
                    ctor = ctors.FirstOrDefault(c => Matches(c.GetParameters(), injection.ParameterValues));
                    if (ctor == null)
                    {
                        throw new InvalidOperationException(string.Format("The type {0} does not have a constructor that takes the parameters given.", type));
                    }
                    values = injection.ParameterValues;
                }
                else
                {
                    // If several constructors carry [InjectionConstructor], or several public
                    // constructors share the longest parameter list, this stub takes the first one
                    // that reflection returns. Unity throws an InvalidOperationException in both
                    // cases because it cannot choose.
                    ctor = ctors.FirstOrDefault(c => Attribute.IsDefined(c, typeof(InjectionConstructorAttribute)))
                        ?? ctors.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
                    if (ctor == null)
                    {
                        if (type.IsValueType) return Activator.CreateInstance(type);
                        throw new InvalidOperationException(string.Format("The type {0} has no public constructor.", type));
                    }
                }
                var arguments = ResolveParameters(ctx, ctor.GetParameters(), values);
                return Invoke(() => ctor.Invoke(arguments));
            }

            static bool Matches(ParameterInfo[] parameters, object[] values)
            {
                if (parameters.Length != values.Length) return false;
                for (int i = 0; i < values.Length; ++i)
                {
                    var resolved = values[i] as ResolvedParameter;
                    Type type = parameters[i].ParameterType;
                    if (resolved != null ? type != resolved.ParameterType && !type.IsAssignableFrom(resolved.ParameterType)
                        : values[i] == null ? type.IsValueType : !type.IsInstanceOfType(values[i]))
                    {
                        return false;
                    }
                }
                return true;
            }

            static object[] ResolveParameters(BuilderContext ctx, ParameterInfo[] parameters, object[] values)
            {
                var result = new object[parameters.Length];
                for (int i = 0; i < parameters.Length; ++i)
                {
                    var p = parameters[i];
                    var parameterOverride = ctx.Overrides.OfType<ParameterOverride>().LastOrDefault(o => o.ParameterName == p.Name);
                    if (parameterOverride != null)
                    {
                        result[i] = parameterOverride.Value;
                        continue;
                    }
                    var resolved = values == null ? null : values[i] as ResolvedParameter;
                    if (values != null && resolved == null)
                    {
                        result[i] = values[i];
                    }
                    else if (resolved != null)
                    {
                        result[i] = ctx.ResolveDependency(resolved.ParameterType, resolved.Name, null);
                    }
                    else
                    {
                        var attribute = (DependencyAttribute)Attribute.GetCustomAttribute(p, typeof(DependencyAttribute));
                        result[i] = ctx.ResolveDependency(p.ParameterType, attribute == null ? null : attribute.Name, null);
                    }
                }
                return result;
            }

            /// <summary>
            /// Calls through reflection and throws the callee's own exception.
            /// </summary>
            static object Invoke(Func<object> call)
            {
                try
                {
                    return call();
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
            }
        }

        #endregion
    }
}
