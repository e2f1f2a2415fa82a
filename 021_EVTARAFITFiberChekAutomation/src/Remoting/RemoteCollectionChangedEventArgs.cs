/*
 * Serializable copy of NotifyCollectionChangedEventArgs, carried by the server's CollectionChanged
 * event and replayed by ReadOnlyObservableCollectionClient, which checks the item arrays for null.
 */
using System;
using System.Linq;
using System.Collections.Specialized;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    [Serializable()]
    public class RemoteCollectionChangedEventArgs : EventArgs
    {
        public RemoteCollectionChangedEventArgs(NotifyCollectionChangedEventArgs source)
        {
            Action = source.Action;
            if (source.NewItems != null)
                NewItems = source.NewItems.OfType<object>().ToArray();
            NewStartingIndex = source.NewStartingIndex;
            if (source.OldItems != null)
                OldItems = source.OldItems.OfType<object>().ToArray();
            OldStartingIndex = source.OldStartingIndex;
        }

        public object[] NewItems { get; private set; }
        public int NewStartingIndex { get; private set; }
        public object[] OldItems { get; private set; }
        public int OldStartingIndex { get; private set; }
        public NotifyCollectionChangedAction Action { get; private set; }
    }
}
