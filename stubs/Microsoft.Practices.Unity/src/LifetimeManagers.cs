// Stand-in for Unity 2's lifetime managers (Microsoft.Practices.Unity): how long the container keeps what it
// builds or is given.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Unity
{
    public abstract class LifetimeManager
    {
        /// <summary>
        /// Set once the manager is registered; a manager serves one registration only.
        /// </summary>
        internal bool InUse { get; set; }

        public abstract object GetValue();
        public abstract void SetValue(object newValue);
        public abstract void RemoveValue();
    }

    /// <summary>
    /// One instance for the container that holds the registration; disposed with it.
    /// </summary>
    public class ContainerControlledLifetimeManager : LifetimeManager, IDisposable
    {
        object _value;

        public override object GetValue() { return _value; }

        public override void SetValue(object newValue) { _value = newValue; }

        public override void RemoveValue() { Dispose(); }

        public void Dispose()
        {
            var disposable = _value as IDisposable;
            _value = null;
            if (disposable != null) disposable.Dispose();
        }
    }

    /// <summary>
    /// Like <see cref="ContainerControlledLifetimeManager"/>, but a child container that resolves the type keeps
    /// an instance of its own.
    /// </summary>
    public class HierarchicalLifetimeManager : ContainerControlledLifetimeManager
    {
    }

    /// <summary>
    /// A new instance on every resolve.
    /// </summary>
    public class TransientLifetimeManager : LifetimeManager
    {
        public override object GetValue() { return null; }
        public override void SetValue(object newValue) { }
        public override void RemoveValue() { }
    }

    /// <summary>
    /// Holds the instance weakly; its owner controls when it goes.
    /// </summary>
    public class ExternallyControlledLifetimeManager : LifetimeManager
    {
        WeakReference _value = new WeakReference(null);

        public override object GetValue() { return _value.Target; }
        public override void SetValue(object newValue) { _value = new WeakReference(newValue); }
        public override void RemoveValue() { }
    }

    /// <summary>
    /// One instance per thread.
    /// </summary>
    public class PerThreadLifetimeManager : LifetimeManager
    {
        [ThreadStatic]
        static Dictionary<Guid, object> _values;

        readonly Guid _key = Guid.NewGuid();

        public override object GetValue()
        {
            object value = null;
            if (_values != null) _values.TryGetValue(_key, out value);
            return value;
        }

        public override void SetValue(object newValue)
        {
            if (_values == null) _values = new Dictionary<Guid, object>();
            _values[_key] = newValue;
        }

        public override void RemoveValue() { }
    }

    /// <summary>
    /// One instance within one call to Resolve, shared by everything built in that call; the container keeps
    /// the value per resolve, so this manager holds none.
    /// </summary>
    public class PerResolveLifetimeManager : LifetimeManager
    {
        public override object GetValue() { return null; }
        public override void SetValue(object newValue) { }
        public override void RemoveValue() { }
    }
}
