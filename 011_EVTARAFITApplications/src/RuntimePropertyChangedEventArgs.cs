/*
 * Carries a changed property's type, name, old value and new value as event data.
 */
namespace EVTARA.FIT.Applications
{
    using System;

    public class RuntimePropertyChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The values are fixed here, since every property has a private setter.
        /// </summary>
        public RuntimePropertyChangedEventArgs(Type type, string name, object oldVal, object newVal)
        {
            this.PropertyType = type;
            this.PropertyName = name;
            this.OldValue = oldVal;
            this.NewValue = newVal;
        }

        public Type PropertyType { get; private set; }

        public string PropertyName { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }
}
