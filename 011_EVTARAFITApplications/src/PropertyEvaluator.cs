/*
 * Computes a value with EvaluateFunction and writes it into one or more target properties through
 * PropertyAccessor objects. A recomputation happens when any trigger notifier reports a change, or
 * when Evaluate is called. Target and PropertyName can each be set only once. The primary accessor
 * is created as soon as both are known.
 */
namespace EVTARA.FIT.Applications
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Data;

    public class PropertyEvaluator<T> : IDisposable
    {
        private PropertyAccessor<T> _propertyAccessor;
        /// <summary>
        /// Every accessor that receives results, with the primary one included. Results are written
        /// in the order accessors were added.
        /// </summary>
        private List<PropertyAccessor<T>> _propertyAccessors;
        private List<PropertyChangeNotifier> _triggers;
        private object _target;
        private string _propertyName;


        public PropertyEvaluator()
            : this(null, null)
        {
        }

        public PropertyEvaluator(Func<T> evaluationFunction)
            : this(null, null)
        {
            this.EvaluateFunction = evaluationFunction;
        }

        public PropertyEvaluator(object target, string propertyName)
        {
            _propertyAccessors = new List<PropertyAccessor<T>>();
            if (target != null && propertyName != null)
            {
                // This path uses the two-argument accessor, which binds TwoWay. The setters and
                // AddTarget bind OneWayToSource.
                _propertyAccessor = new PropertyAccessor<T>(target, propertyName);
                _propertyAccessors.Add(_propertyAccessor);
            }
            _target = target;
            _propertyName = propertyName;
        }


        public object Target
        {
            get
            {
                return _target;
            }
            set
            {
                if (_target != null)
                {
                    // A second assignment throws even with the same object. Assigning null leaves
                    // the target unset.
                    throw new InvalidOperationException("Cannot change the Target property becuase it has already been set.");
                }
                _target = value;
                // Whichever of Target and PropertyName is set last creates the accessor. Setting
                // only one of them creates nothing.
                if (_propertyName != null)
                {
                    _propertyAccessor = new PropertyAccessor<T>(_target, _propertyName, BindingMode.OneWayToSource);
                    _propertyAccessors.Add(_propertyAccessor);
                }
            }
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
            set
            {
                if (_propertyName != null)
                {
                    throw new InvalidOperationException("Cannot change the PropetyName property because it has already been set.");
                }
                _propertyName = value;
                if (_target != null)
                {
                    _propertyAccessor = new PropertyAccessor<T>(_target, _propertyName, BindingMode.OneWayToSource);
                    _propertyAccessors.Add(_propertyAccessor);
                }
            }
        }

        public Func<T> EvaluateFunction { get; set; }

        public void AddPropertyTrigger(object source, string propertyPath)
        {
            this.AddPropertyTrigger(new PropertyChangeNotifier(source, propertyPath));
        }

        public void AddPropertyTrigger(PropertyChangeNotifier trigger)
        {
            if (_triggers == null)
            {
                _triggers = new List<PropertyChangeNotifier>();
            }
            // Triggers are never unsubscribed. Each one keeps calling the handler until it is
            // collected.
            trigger.PropertyChanged += new Action<string, object>(trigger_PropertyChanged);
            _triggers.Add(trigger);
        }

        /// <summary>
        /// The path and value are ignored. Any trigger simply re-runs the whole function.
        /// </summary>
        private void trigger_PropertyChanged(string propertyPath, object value)
        {
            // Nothing happens until a function and at least one accessor exist. Changes that fire
            // before then are lost.
            if (this.EvaluateFunction != null && _propertyAccessors.Count > 0)
            {
                T result = this.EvaluateFunction();
                foreach (var accessor in _propertyAccessors)
                {
                    accessor.Value = result;
                }
            }
        }

        public void Evaluate()
        {
            if (this.EvaluateFunction != null && _propertyAccessors.Count > 0)
            {
                T result = this.EvaluateFunction();
                foreach (var accessor in _propertyAccessors)
                {
                    accessor.Value = result;
                }
            }
        }

        /// <summary>
        /// The first call fills the primary Target and PropertyName. Later calls add extra
        /// accessors. Example: AddTarget(a, "X") then AddTarget(b, "Y") writes each result to both
        /// a.X and b.Y.
        /// </summary>
        public void AddTarget(object target, string propertyName)
        {
            if (_target == null && _propertyName == null)
            {
                this.Target = target;
                this.PropertyName = propertyName;
            }
            else
            {
                _propertyAccessors.Add(new PropertyAccessor<T>(target, propertyName, BindingMode.OneWayToSource));
            }
        }

        /// <summary>
        /// Binds another object's property of the same name as PropertyName.
        /// </summary>
        public void AddTarget(object target)
        {
            if (_propertyName == null)
            {
                throw new InvalidOperationException("The PropertyName cannot be null.");
            }
            _propertyAccessors.Add(new PropertyAccessor<T>(target, _propertyName, BindingMode.OneWayToSource));
        }

        /// <summary>
        /// After clearing, triggers and Evaluate do nothing, because both need at least one
        /// accessor. The accessors are not disposed here.
        /// </summary>
        public void Dispose()
        {
            _propertyAccessor = null;
            _propertyAccessors.Clear();
        }
    }
}
