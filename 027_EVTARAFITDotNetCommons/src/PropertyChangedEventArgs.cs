using System.ComponentModel;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Property change with the old and the new value.
    /// </summary>
    public class PropertyChangedEventArgs<T> : PropertyChangedEventArgs
    {
        public PropertyChangedEventArgs(string propertyName, T oldValue, T newValue)
            : base(propertyName)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; private set; }
        public T NewValue { get; private set; }
    }

    /// <summary>
    /// Event arguments that a handler marks as handled.
    /// </summary>
    public class HandleableEventArgs : System.EventArgs
    {
        public bool Handled { get; set; }
    }
}
