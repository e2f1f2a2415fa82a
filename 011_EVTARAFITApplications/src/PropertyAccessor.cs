/*
 * Wraps a WPF binding from a private dependency property to a property path on any source object.
 * Code can then read or write that property by path and hear about changes through ValueChanged.
 * The binding mode decides the direction: OneWay follows the source, OneWayToSource pushes Value
 * into the source, and TwoWay does both.
 */
namespace EVTARA.FIT.Applications
{
    using System.Windows;
    using System.Windows.Data;

    public class PropertyAccessor<T> : DependencyObject, System.IDisposable
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(T), typeof(PropertyAccessor<T>),
                new FrameworkPropertyMetadata(default(T), new PropertyChangedCallback(OnValueChanged)));

        private object _source;
        private string _propertyPath;

        /// <summary>
        /// A write raises ValueChanged, and with OneWayToSource or TwoWay it is also written to the
        /// source.
        /// </summary>
        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyAccessor<T>)d).OnValueChanged(e);
        }

        protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.ValueChanged != null)
            {
                this.ValueChanged(e.NewValue);
            }
        }

        /// <summary>
        /// Raised with the new value on every change of Value, whether the change came from the
        /// source or from a direct set.
        /// </summary>
        internal event System.Action<object> ValueChanged;

        public PropertyAccessor(object source, string propertyPath, BindingMode bindingMode)
            : this(source, propertyPath, bindingMode, default(T))
        {
        }

        public PropertyAccessor(object source, string propertyPath, BindingMode bindingMode, T initialValue)
        {
            // The thread check applies only when a WPF Application exists. Without one,
            // construction on any thread proceeds.
            if (Application.Current != null && Application.Current.Dispatcher != null && !Application.Current.Dispatcher.CheckAccess())
            {
                throw new System.InvalidOperationException("Cannot instantiate PropertyAccessor on non-UI thread!");
            }

            Binding binding = new Binding(propertyPath);
            binding.Source = source;
            binding.Mode = bindingMode;

            BindingOperations.SetBinding(this, ValueProperty, binding);
            _source = source;
            _propertyPath = propertyPath;
            // Only OneWayToSource uses the initial value, pushing it into the source at once. The
            // other modes take the value from the source, so initialValue is ignored.
            if (bindingMode == BindingMode.OneWayToSource)
            {
                this.Value = initialValue;
            }
        }

        public PropertyAccessor(object source, string propertyPath)
            : this(source, propertyPath, BindingMode.TwoWay)
        {
        }


        public void Dispose()
        {
            // After Dispose, Value no longer follows the source and ValueChanged has no
            // subscribers. They are dropped first, so that clearing the binding below does not
            // hand them the default value.
            this.ValueChanged = null;
            if (_source != null)
            {
                var binding = new Binding(_propertyPath);
                binding.Source = _source;
                BindingOperations.SetBinding(this, ValueProperty, binding);
                // A second Dispose, as the finalizer makes after an explicit one, skips the
                // rebinding and only clears the binding.
                _source = null;
            }
            BindingOperations.ClearBinding(this, ValueProperty);
        }

        /// <summary>
        /// Marshals Dispose onto the dispatcher that owns this object and blocks until it finishes,
        /// because binding operations must run on that thread.
        /// </summary>
        ~PropertyAccessor()
        {
            this.Dispatcher.Invoke(new System.Action(this.Dispose));
        }
    }
}
