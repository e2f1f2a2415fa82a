/*
 * Watches one property path on a source through a OneWay binding to a private dependency property.
 * It raises PropertyChanged with that path and the new value on each change. More paths on the
 * same source can be added as children, whose events are forwarded with the child's own path. With
 * a null path, the notifier binds nothing and only relays its children.
 */
namespace EVTARA.FIT.Applications
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Data;

    public class PropertyChangeNotifier : DependencyObject
    {
        private static readonly DependencyProperty MyValueProperty =
            DependencyProperty.Register("MyValue", typeof(object), typeof(PropertyChangeNotifier),
                new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnMyValueChanged)));

        /// <summary>
        /// Holding the children here keeps their bindings referenced for as long as this notifier
        /// is.
        /// </summary>
        private List<PropertyChangeNotifier> _children;

        public event Action<string, object> PropertyChanged;


        private object MyValue
        {
            get { return GetValue(MyValueProperty); }
            set { SetValue(MyValueProperty, value); }
        }

        private static void OnMyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PropertyChangeNotifier)d).OnMyValueChanged(e);
        }

        protected virtual void OnMyValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                // Passes this notifier's path, which is null for a notifier built without one.
                this.PropertyChanged(this.PropertyPath, e.NewValue);
            }
        }


        public PropertyChangeNotifier(object source)
            : this(source, null)
        {
        }

        public PropertyChangeNotifier(object source, string propertyPath)
        {
            _children = new List<PropertyChangeNotifier>();

            this.Source = source;
            this.PropertyPath = propertyPath;

            if (propertyPath != null)
            {
                Binding myBinding = new Binding(propertyPath);
                myBinding.Source = this.Source;
                myBinding.Mode = BindingMode.OneWay;

                BindingOperations.SetBinding(this, MyValueProperty, myBinding);
            }
        }


        public string PropertyPath { get; private set; }

        public object Source { get; private set; }


        public void AddPropertyPath(string propertyPath)
        {
            var child = new PropertyChangeNotifier(this.Source, propertyPath);
            // The forwarded first argument is the child's path, so a listener can tell which
            // property changed.
            child.PropertyChanged += (s, o) => { if (this.PropertyChanged != null) this.PropertyChanged(s, o); };
            _children.Add(child);
        }
    }
}
