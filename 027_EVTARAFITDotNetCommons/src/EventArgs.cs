using System;
using System.ComponentModel;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Event arguments carrying one item.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }

    /// <summary>
    /// Event arguments through which a handler answers a query by setting Value.
    /// </summary>
    public class QueryEventArgs<T> : EventArgs
    {
        public QueryEventArgs()
        {
        }

        public QueryEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }

    /// <summary>
    /// Reports an exception; a handler sets Handled when it has dealt with it.
    /// </summary>
    public class ExceptionEventArgs : HandledEventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
