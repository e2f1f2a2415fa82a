// Stand-in for Unity 2's injection configuration (Microsoft.Practices.Unity): injection members and parameter
// values, resolver overrides, the injection attributes and the resolution exception.
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Microsoft.Practices.Unity
{
    public abstract class InjectionMember
    {
    }

    /// <summary>
    /// Picks the constructor whose parameters take the given values: a <see cref="Type"/> or a
    /// <see cref="ResolvedParameter"/> is resolved from the container, anything else is passed as it is.
    /// </summary>
    public class InjectionConstructor : InjectionMember
    {
        public InjectionConstructor(params object[] parameterValues)
        {
            ParameterValues = (parameterValues ?? new object[0])
                .Select(v => v is Type ? new ResolvedParameter((Type)v) : v).ToArray();
        }

        internal object[] ParameterValues { get; private set; }
    }

    /// <summary>
    /// A parameter value that the container resolves.
    /// </summary>
    public class ResolvedParameter
    {
        public ResolvedParameter(Type parameterType) : this(parameterType, null) { }

        public ResolvedParameter(Type parameterType, string name)
        {
            if (parameterType == null) throw new ArgumentNullException("parameterType");
            ParameterType = parameterType;
            Name = name;
        }

        public Type ParameterType { get; private set; }
        public string Name { get; private set; }
    }

    public class ResolvedParameter<TParameter> : ResolvedParameter
    {
        public ResolvedParameter() : base(typeof(TParameter)) { }
        public ResolvedParameter(string name) : base(typeof(TParameter), name) { }
    }

    /// <summary>
    /// A value given to one call to Resolve that replaces what the container would resolve.
    /// </summary>
    public abstract class ResolverOverride
    {
        protected ResolverOverride(object value)
        {
            Value = value;
        }

        internal object Value { get; private set; }
    }

    /// <summary>
    /// Replaces every dependency of the given type (constructor parameters, injected properties and methods).
    /// </summary>
    public class DependencyOverride : ResolverOverride
    {
        public DependencyOverride(Type typeToConstruct, object dependencyValue) : base(dependencyValue)
        {
            if (typeToConstruct == null) throw new ArgumentNullException("typeToConstruct");
            DependencyType = typeToConstruct;
        }

        internal Type DependencyType { get; private set; }
    }

    public class DependencyOverride<T> : DependencyOverride
    {
        public DependencyOverride(object dependencyValue) : base(typeof(T), dependencyValue) { }
    }

    /// <summary>
    /// Replaces the constructor parameter of the given name.
    /// </summary>
    public class ParameterOverride : ResolverOverride
    {
        public ParameterOverride(string parameterName, object parameterValue) : base(parameterValue)
        {
            if (parameterName == null) throw new ArgumentNullException("parameterName");
            ParameterName = parameterName;
        }

        internal string ParameterName { get; private set; }
    }

    /// <summary>
    /// Marks the constructor the container uses.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public sealed class InjectionConstructorAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a method the container calls after construction, its parameters resolved.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class InjectionMethodAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a property to set, or a parameter to resolve, from the container, optionally by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute() : this(null) { }

        public DependencyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    [Serializable]
    public class ResolutionFailedException : Exception
    {
        public ResolutionFailedException(Type typeRequested, string nameRequested, string message, Exception innerException)
            : base(string.Format("Resolution of the dependency failed, type = \"{0}\", name = \"{1}\".\n{2}",
                typeRequested, nameRequested ?? "(none)", message), innerException)
        {
            TypeRequested = typeRequested == null ? null : typeRequested.FullName;
            NameRequested = nameRequested;
        }

        /// <summary>
        /// Rebuilds the exception where it is received (e.g. by an automation client over remoting).
        /// </summary>
        protected ResolutionFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            TypeRequested = info.GetString("TypeRequested");
            NameRequested = info.GetString("NameRequested");
        }

        public string TypeRequested { get; private set; }
        public string NameRequested { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("TypeRequested", TypeRequested);
            info.AddValue("NameRequested", NameRequested);
        }
    }
}
