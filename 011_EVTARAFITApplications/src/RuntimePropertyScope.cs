using System;
using System.Collections.Generic;
using System.Linq;

using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications
{
    /// <summary>
    /// Implementation of the <see cref="IRuntimePropertyScope"/> interface.
    /// </summary>
    public class RuntimePropertyScope : IRuntimePropertyScope
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimePropertyScope"/> class with no parent scope.
        /// </summary>
        public RuntimePropertyScope() :
            this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RuntimePropertyScope"/> class.
        /// </summary>
        /// <param name="parent">The parent scope.</param>
        public RuntimePropertyScope(IRuntimePropertyScope parent)
        {
            // Only this scope's own values are stored here. Nothing in this class reads the
            // parent's values.
            _properties = new Dictionary<Tuple<Type, string>, object>();
            _parent = parent;
        }

        #endregion

        #region IPropertyScope Members

        /// <summary>
        /// Occurs when the value for a registered property has been changed.
        /// </summary>
        public event EventHandler<RuntimePropertyChangedEventArgs> PropertyChanged;

        /// <summary>
        /// Returns the value of the property with the specified name.
        /// </summary>
        /// <typeparam name="T">The static type of the property value.</typeparam>
        /// <param name="propertyName">The name of the property whose value to return.</param>
        /// <returns>The value of the property with the specified name, or the default value of <typeparamref name="T"/> if it is not set in this scope.</returns>
        public T GetProperty<T>(string propertyName)
        {
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");

            // The key combines T and the name, so GetProperty<int>("X") does not see a value
            // stored with SetProperty<string>("X").
            var key = GetKey(typeof(T), propertyName);
            // An unset key yields default(T) without looking at the parent. A stored value of
            // another runtime type throws InvalidCastException on the cast.
            if (_properties.ContainsKey(key))
                return (T)_properties[key];
            return default(T);
        }

        /// <summary>
        /// Sets the value of the specified property to the specified value.
        /// </summary>
        /// <typeparam name="T">The static type of the property value.</typeparam>
        /// <param name="value">The property value.</param>
        /// <param name="propertyName">The name of the property whose value to set.</param>
        public void SetProperty<T>(T value, string propertyName)
        {
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");

            var key = GetKey(typeof(T), propertyName);
            // Stays null when the key is absent, so the first set of a non-null value reports an
            // old value of null.
            object oldVal;
            _properties.TryGetValue(key, out oldVal);
            // The value is stored before listeners are called, so a handler that reads the
            // property sees the new value.
            _properties[key] = value;

            // Notify any listeners that this property has been set
            NotifyPropertyChanged(typeof(T), propertyName, oldVal, value);
        }

        /// <summary>
        /// Clears any value of the specified property from this scope.
        /// </summary>
        /// <typeparam name="T">The static type of the property.</typeparam>
        /// <param name="propertyName">The name of the property to clear.</param>
        /// <remarks>
        /// This method has no effect if this scope doesn't have a specific value for the given property.
        /// </remarks>
        public void ClearProperty<T>(string propertyName)
        {
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");

            // Clearing reports a new value of null. Clearing a key that was never set reports
            // nothing, because old and new are both null.
            var key = GetKey(typeof(T), propertyName);
            object oldVal;
            _properties.TryGetValue(key, out oldVal);
            _properties.Remove(key);
            NotifyPropertyChanged(typeof(T), propertyName, oldVal, null);
        }
        /// <summary>
        /// Gets a value indicating whether the specified property is set in this scope.
        /// </summary>
        /// <typeparam name="T">The static type of the property.</typeparam>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns><see langword="true"/> if this scope has a specific setting for the specified property; otherwise <see langword="false"/>.</returns>
        /// <remarks>
        /// A return value of <see langword="false"/> doesn't mean that the property itself is not set in any scope,
        /// but only that this scope doesn't have a specific value for the property.
        /// An ancestor scope may have a value specified for this property.
        /// </remarks>
        public bool IsPropertySet<T>(string propertyName)
        {
            if (propertyName == null)
                throw new ArgumentNullException("propertyName");

            var key = GetKey(typeof(T), propertyName);
            return _properties.ContainsKey(key);
        }

        /// <summary>
        /// Gets the parent scope to this scope (<see langword="null"/> if there is no parent scope).
        /// </summary>
        public IRuntimePropertyScope Parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// Gets the root scope (the topmost ancestor scope).
        /// </summary>
        public IRuntimePropertyScope Root
        {
            get
            {
                // Returns this scope itself when there is no parent.
                IRuntimePropertyScope ancestor = this;
                while (ancestor.Parent != null)
                    ancestor = ancestor.Parent;
                return ancestor;
            }
        }

        #endregion

        #region Private Methods

        private void NotifyPropertyChanged(Type type, string name, object oldVal, object newVal)
        {
            // No event is raised when the old and new values are equal by
            // SpecificEqualityComparer. Setting a property to its current value is therefore
            // silent.
            if (PropertyChanged != null && !SpecificEqualityComparer.Instance.Equals(oldVal, newVal))
                PropertyChanged(this, new RuntimePropertyChangedEventArgs(type, name, oldVal, newVal));
        }
        
        private static Tuple<Type, string> GetKey(Type t, string s)
        {
            // Type and name together are the dictionary key.
            return Tuple.Create(t, s);
        }

        #endregion

        #region Private Fields

        private Dictionary<Tuple<Type, string>, object> _properties;
        private IRuntimePropertyScope _parent;

        #endregion
    }
}
