/*
 * Holds one value for an owner object. When the value changes, it calls the owner's change handler
 * with the property name and raises its own PropertyChanged for "Value". SetValueWithoutNotify and
 * NotifyChange split that into a silent store and a later flush. A PropertyEvaluator can be
 * attached so that a computed result is written into Value through a binding.
 */
namespace EVTARA.FIT.Applications
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    using EVTARA.FIT.DotNetCommons;
    using EVTARA.FIT.Logging;

    public class ObservableProperty<T> : INotifyPropertyChanged
    {
        /// <summary>
        /// Prefix for trace messages, for example "Outer.Inner." for a nested type. It stays null
        /// when no owner is given.
        /// </summary>
        protected string _ownerTypeName;
        protected string _name;
        protected T _value;
        protected Action<string> _changeHandler;
        protected IEqualityComparer<T> _comparer;
        protected PropertyEvaluator<T> _propertyEvaluator;
        protected ILogger Logger;

        /// <summary>
        /// Set by SetValueWithoutNotify and cleared only by NotifyChange. A plain Value assignment
        /// does not clear it.
        /// </summary>
        private bool _changeNotificationPending = false;
        
        public ObservableProperty(object owner, string name, Action<string> changeHandler, IEqualityComparer<T> valueComparer, ILogger logger)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (changeHandler == null)
            {
                throw new ArgumentNullException("changeHandler");
            }
            if (owner != null)
            {
                _ownerTypeName = owner.GetType().Name.Replace('+', '.') + ".";
            }

            _name = name;
            _value = default(T);
            _changeHandler = changeHandler;
            _comparer = valueComparer;
            if (logger == null)
            {
                this.Logger = new NullLogger();
            }
            else
            {
                this.Logger = logger;
            }
        }

        public ObservableProperty(object owner, string name, Action<string> changeHandler, ILogger logger)
            : this(owner, name, changeHandler, EqualityComparer<T>.Default, logger)
        {
        }

        /// <summary>
        /// The initial value is stored after the chained constructor, so it raises no notification
        /// and writes no trace.
        /// </summary>
        public ObservableProperty(object owner, string name, Action<string> changeHandler, ILogger logger, T initialValue)
            : this(owner, name, changeHandler, EqualityComparer<T>.Default, logger)
        {
            _value = initialValue;
        }

        public ObservableProperty(object owner, string name, Action<string> changeHandler)
            : this(owner, name, changeHandler, EqualityComparer<T>.Default, null)
        {
        }


        public virtual T Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The comparer decides whether anything happens. Example: with the default
                // comparer for int, setting 5 when the value is 5 does nothing, while setting 7
                // notifies once.
                if (!_comparer.Equals(_value, value))
                {
                    Logger.Trace("{0}{1} Changed value from \"{2}\" to \"{3}\"", _ownerTypeName, _name, _value != null ? _value.ToString() : "null", value != null ? value.ToString() : "null");
                    var oldValue = _value;
                    // Stored before the handler runs, so the owner's handler reads the new value.
                    // The event then carries both the old and the new value.
                    _value = value;
                    _changeHandler(_name);
                    if (_propertyChangedEventHandler != null)
                    {
                        _propertyChangedEventHandler(this, new PropertyChangedEventArgs<T>("Value", oldValue, _value));
                    }
                }
            }
        }

        /// <summary>
        /// Repeated calls coalesce into one later notification. Setting 3 to 5 and back to 3 still
        /// leaves a notification pending, because the flag does not track the original value.
        /// </summary>
        public void SetValueWithoutNotify(T value)
        {
            if (!_comparer.Equals(_value, value))
            {
                Logger.Trace("{0}{1} Changed value from \"{2}\" to \"{3}\"", _ownerTypeName, _name, _value != null ? _value.ToString() : "null", value != null ? value.ToString() : "null");

                _value = value;
                _changeNotificationPending = true;
            }
        }

        /// <summary>
        /// The flushed event uses plain PropertyChangedEventArgs, so it has no old or new values.
        /// Calling this with nothing pending does nothing.
        /// </summary>
        public void NotifyChange()
        {
            if (_changeNotificationPending)
            {
                _changeHandler(_name);
                if (_propertyChangedEventHandler != null)
                {
                    _propertyChangedEventHandler(this, new System.ComponentModel.PropertyChangedEventArgs("Value"));
                }
            }
            _changeNotificationPending = false;
        }

        /// <summary>
        /// Target is assigned before PropertyName. The evaluator builds its OneWayToSource accessor
        /// on this object's Value only once both are known. The evaluator throws if either was
        /// already set.
        /// </summary>
        public void SetPropertyEvaluator(PropertyEvaluator<T> propertyEvaluator)
        {
            _propertyEvaluator = propertyEvaluator;
            _propertyEvaluator.Target = this;
            _propertyEvaluator.PropertyName = "Value";
        }

        PropertyChangedEventHandler _propertyChangedEventHandler;

        /// <summary>
        /// Implemented explicitly, so subscribers must go through an INotifyPropertyChanged
        /// reference, as WPF bindings do.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                _propertyChangedEventHandler += value;
            }
            remove
            {
                _propertyChangedEventHandler -= value;
            }
        }
    }
}
