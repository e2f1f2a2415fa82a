/*
 * Exposes an enumerable to remote clients as snapshot arrays plus change notifications. If the
 * source implements INotifyCollectionChanged, each change is re-raised wrapped in
 * RemoteCollectionChangedEventArgs. Dispose unhooks from the source and drops both the source and
 * all subscribers. GetItems then fails, because ToArray receives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.FiberChek.Automation.Remoting;
using System.Collections.Specialized;

namespace EVTARA.FIT.FiberChek.Automation
{
    public class ReadOnlyObservableCollectionServer<T> :
        MarshalByRefObject,
        IReadOnlyObservableCollectionServer<T>,
        IDisposable
    {
        public ReadOnlyObservableCollectionServer(IEnumerable<T> source)
        {
            _source = source;
            var incc = source as INotifyCollectionChanged;
            if (incc != null)
                incc.CollectionChanged += new NotifyCollectionChangedEventHandler(source_CollectionChanged);
        }

        void source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            EventHelper.Raise(ref CollectionChanged, this, new RemoteCollectionChangedEventArgs(e));
        }

        public event EventHandler<RemoteCollectionChangedEventArgs> CollectionChanged;

        public T[] GetItems()
        {
            // Copies the current items into a new array, so callers get a snapshot rather than a
            // live view.
            return _source.ToArray();
        }

        #region IDisposable Members

        public void Dispose()
        {
            INotifyCollectionChanged incc = _source as INotifyCollectionChanged;
            if (incc != null)
                incc.CollectionChanged -= source_CollectionChanged;

            _source = null;
            CollectionChanged = null;
        }

        #endregion

        private IEnumerable<T> _source;
    }
}
