/*
 * Keeps a local ObservableCollection in step with a remote collection server and exposes it
 * read-only through Target. Setting Server drops any earlier server and its items, loads the new
 * server's current items through the wrapper function and subscribes to its CollectionChanged
 * event. Each later event is replayed on the local list by index, again wrapping new items. The
 * _collectionChanging flag blocks re-entry while a load or replay is running. Dispose releases
 * local IDisposable items, then detaches and disposes the server.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace EVTARA.FIT.FiberChek.Automation.Remoting
{
    class ReadOnlyObservableCollectionClient<T> : Wrapper<IReadOnlyObservableCollectionServer<T>>
    {
        IReadOnlyObservableCollectionServer<T> _server;
        ObservableCollection<T> _target;
        /// <summary>
        /// Converts each incoming item into what Target stores; becomes the identity function when
        /// null is passed in.
        /// </summary>
        Func<T, T> _wrapperFunction;
        /// <summary>
        /// True while SetServer or server_CollectionChanged is changing _target; an event that
        /// arrives then is ignored rather than applied.
        /// </summary>
        bool _collectionChanging;

        /// <summary>
        /// Starts without a server; assign Server later to load items.
        /// </summary>
        public ReadOnlyObservableCollectionClient(Func<T, T> wrapperFunction) : this(null, wrapperFunction) { }

        public ReadOnlyObservableCollectionClient(IReadOnlyObservableCollectionServer<T> server, Func<T, T> wrapperFunction) : base(server)
        {
            // Assigned before SetServer runs, so a non-null server first takes SetServer's detach
            // path while the list is still empty, and is then subscribed.
            _server = server;
            _wrapperFunction = wrapperFunction;
            if (_wrapperFunction == null)
                _wrapperFunction = (obj) => obj;
            _target = new ObservableCollection<T>();
            // Target wraps _target once and is not replaced afterwards, so consumers can keep the
            // same reference across server changes.
            Target = new ReadOnlyObservableCollection<T>(_target);
            SetServer(server);
        }

        private void SetServer(IReadOnlyObservableCollectionServer<T> server)
        {
            _collectionChanging = true;
            try
            {
                // Detaches from the old server before switching, so its later events no longer
                // reach this client, and clears the old items.
                if (_server != null)
                {
                    _server.CollectionChanged -= new EventHandler<RemoteCollectionChangedEventArgs>(server_CollectionChanged);
                    _target.Clear();
                }
                _server = server;
                if (_server != null)
                {
                    foreach (var item in _server.GetItems())
                    {
                        _target.Add(_wrapperFunction(item));
                    }
                    _server.CollectionChanged += new EventHandler<RemoteCollectionChangedEventArgs>(server_CollectionChanged);
                    // SetRemote is called only for a non-null server.
                    SetRemote(_server);
                }
            }
            finally
            {
                _collectionChanging = false;
            }
        }

        /// <summary>
        /// Replays a remote change on _target by index. Example: a Move with OldItems [a] at
        /// OldStartingIndex 2 and NewItems [a] at NewStartingIndex 0 removes index 2, then inserts
        /// a freshly wrapped a at 0.
        /// </summary>
        public void server_CollectionChanged(object sender, RemoteCollectionChangedEventArgs e)
        {
            if (_collectionChanging) return;
            _collectionChanging = true;
            try
            {
                switch (e.Action)
                {
                    // Add, Remove and Move share one path: removals start at OldStartingIndex,
                    // insertions start at NewStartingIndex, and each inserted item is wrapped
                    // again, so a moved item gets a new wrapper instance.
                    case NotifyCollectionChangedAction.Add:
                    case NotifyCollectionChangedAction.Remove:
                    case NotifyCollectionChangedAction.Move:
                        if (e.OldItems != null)
                        {
                            int i = e.OldStartingIndex;
                            foreach (T removed in e.OldItems)
                            {
                                _target.RemoveAt(i++);
                            }
                        }
                        if (e.NewItems != null)
                        {
                            int i = e.NewStartingIndex;
                            foreach (T anAdded in e.NewItems)
                            {
                                _target.Insert(i++, _wrapperFunction(anAdded));
                            }
                        }
                        break;

                    // Overwrites positions from NewStartingIndex upward with freshly wrapped new
                    // items.
                    case NotifyCollectionChangedAction.Replace:
                        if (e.NewItems != null)
                        {
                            int i = e.NewStartingIndex;
                            foreach (T aReplaced in e.NewItems)
                            {
                                _target[i++] = _wrapperFunction(aReplaced);
                            }
                        }
                        break;
                    // Reset ignores the event's item lists and reloads the full contents from the
                    // server.
                    case NotifyCollectionChangedAction.Reset:
                        _target.Clear();
                        foreach (var item in _server.GetItems())
                        {
                            _target.Add(_wrapperFunction(item));
                        }
                        break;
                }
            }
            finally
            {
                _collectionChanging = false;
            }
        }

        public IReadOnlyObservableCollectionServer<T> Server
        {
            get { return _server; }
            set { SetServer(value); }
        }

        public ReadOnlyObservableCollection<T> Target { get; private set; }

        /// <summary>
        /// Exposes the conversion in use, including the identity default.
        /// </summary>
        public Func<T, T> ToTargetConversion
        {
            get { return _wrapperFunction; }
        }

        /// <summary>
        /// Disposes only local items; transparent proxies are skipped because they stand for remote
        /// objects.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                foreach (var disposable in Target.OfType<IDisposable>())
                {
                    if (!System.Runtime.Remoting.RemotingServices.IsTransparentProxy(disposable))
                        disposable.Dispose();
                }
                // The server reference is kept so it can be disposed after SetServer(null) has
                // unsubscribed it and cleared Target.
                var server = _server;
                SetServer(null);
                if (server != null) server.Dispose();
            }
            catch (System.Runtime.Remoting.RemotingException) { }
            // Runs even when a RemotingException cut the cleanup short.
            base.Dispose();
        }
    }
}
