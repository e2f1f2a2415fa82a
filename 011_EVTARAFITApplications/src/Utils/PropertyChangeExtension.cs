/*
 * Lets a caller watch one named property of an INotifyPropertyChanged source while holding the
 * caller's handler only weakly. Each registration becomes a HandlerItem that subscribes to the
 * source, filters by name and forwards to the handler while it still exists. Items sit in a static
 * dictionary keyed by a hash of source, handler target, handler method and property name, guarded
 * by _Lock. A timer purges items whose handler was collected and stops when none remain; Remove
 * also stops it once the dictionary empties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Utils
{
    public static class PropertyChangeExtension
    {
        static private Dictionary<int, HandlerItem> _HandlerItems;
        static private System.Timers.Timer _Timer;
        static private int _PurgeIntervalMS = 10000;
        static private object _Lock = new object();

        public static void AddPropertyChangedHandler(this INotifyPropertyChanged source, PropertyChangedEventHandler handler, string propertyName)
        {
            // Initialize the dictionary if necessary
            if (_HandlerItems == null)
                _HandlerItems = new Dictionary<int, HandlerItem>();

            // Initialize the purge timer if necessary
            if (_Timer == null)
            {
                _Timer = new System.Timers.Timer(_PurgeIntervalMS);
                _Timer.Elapsed += new System.Timers.ElapsedEventHandler(_Timer_Elapsed);
            }

            // Protect the _Entries object
            lock (_Lock)
            {
                // Add the handler item
                HandlerItem handlerItem = new HandlerItem(source, handler, propertyName);
                HandlerItem existing;
                // The same source, handler target, method and property name give the same key, so
                // a repeat registration detaches the older item before replacing it; otherwise the
                // source would call the handler twice.
                if (_HandlerItems.TryGetValue(handlerItem.GetHashCode(), out existing))
                    existing.Dispose();
                _HandlerItems[handlerItem.GetHashCode()] = handlerItem;
            }

            // Start the timer if necessary
            if (!_Timer.Enabled)
                _Timer.Start();
        }

        public static void RemovePropertyChangedHandler(this INotifyPropertyChanged source, PropertyChangedEventHandler handler, string propertyName)
        {
            int remaining = 0;

            // Protect the _Entries object
            lock (_Lock)
            {
                // Remove from the index if it exists
                if (_HandlerItems != null)
                {
                    // The key is recomputed from the inputs, so callers must pass the same source,
                    // handler and property name they added with; a new delegate over the same
                    // target and method still matches.
                    int key = HandlerItem.ComputeHashCode(source, handler, propertyName);
                    HandlerItem item;
                    if (_HandlerItems.TryGetValue(key, out item))
                        item.Dispose();
                    _HandlerItems.Remove(key);
                    remaining = _HandlerItems.Count;
                }
            }

            // Stop the timer if necessary
            if (remaining == 0 && _Timer != null)
                _Timer.Stop();
        }

        /// <summary>
        /// Get or set the purge interval in milliseconds.
        /// </summary>
        public static int PurgeIntervalMS
        {
            get { return _PurgeIntervalMS; }
            set
            {
                if (_PurgeIntervalMS != value)
                {
                    _PurgeIntervalMS = value;
                    if (_Timer != null)
                        _Timer.Interval = value;
                }
            }
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the purge takes the same lock as Add and
        /// Remove.
        /// </summary>
        private static void _Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TryPurge();
        }

        private static void TryPurge()
        {
            try
            {
                if (_HandlerItems == null)
                    return;

                lock (_Lock)
                {
                    List<int> expired = null;

                    // Get all expired entries
                    foreach (HandlerItem item in _HandlerItems.Values)
                    {
                        // Dead keys are gathered first and removed after the loop, so the
                        // dictionary is not changed while its values are being enumerated.
                        if (!item.IsAlive)
                        {
                            if (expired == null)
                                expired = new List<int>();
                            expired.Add(item.GetHashCode());
                            // Dispose detaches from the source if the source is still alive, which
                            // ends the source's reference to the item.
                            item.Dispose();
                        }
                    }

                    // Remove expired entries
                    if (expired != null)
                        foreach (int key in expired)
                            _HandlerItems.Remove(key);

                    // Stop the timer if there are no handlers
                    if (_HandlerItems.Count == 0 && _Timer != null)
                        _Timer.Stop();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Holds the source weakly and the handler through WeakDelegateReference; while subscribed,
        /// the source's event list and the static dictionary both keep the item itself reachable.
        /// </summary>
        private class HandlerItem
        {
            private WeakReference _source;
            private WeakDelegateReference _handler;
            private string _propertyName;
            private int _hashCode;

            public HandlerItem(INotifyPropertyChanged source, PropertyChangedEventHandler handler, string propertyName)
            {
                _source = new WeakReference(source);
                _handler = new WeakDelegateReference(handler, false);
                _propertyName = propertyName;

                // Make sure we can relay the callback
                source.PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);

                // Compute hashcode
                _hashCode = ComputeHashCode(source, handler, propertyName);
            }

            private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                // Only an exact, case-sensitive match on the name forwards the notification; any
                // other name is ignored.
                if (e.PropertyName == _propertyName)
                {
                    PropertyChangedEventHandler handler = _handler.Target as PropertyChangedEventHandler;
                    // Once the handler has been collected, the first matching notification
                    // detaches the item ahead of the timer; its dictionary entry remains until a
                    // purge.
                    if (handler != null)
                        handler(sender, e);
                    else
                        Dispose();
                }
            }

            public bool IsAlive
            {
                get { return _handler.IsAlive; }
            }

            public void Dispose()
            {
                INotifyPropertyChanged source = _source.Target as INotifyPropertyChanged;
                if (source != null)
                    source.PropertyChanged -= OnPropertyChanged;
            }

            public override int GetHashCode()
            {
                return _hashCode;
            }

            public static int ComputeHashCode(INotifyPropertyChanged source, PropertyChangedEventHandler handler, string propertyName)
            {
                object target = handler.Target;
                // Combines four hashes with multiplier 31 and wraps on overflow through unchecked;
                // a static handler has a null target and contributes 0. For hashes 1, 2, 3 and 4:
                // ((1*31+2)*31+3)*31+4 = 31810. propertyName must be non-null here.
                return unchecked(
                    ((source.GetHashCode() * 31 +
                    (target != null ? target.GetHashCode() : 0)) * 31 +
                    handler.Method.GetHashCode()) * 31 +
                    propertyName.GetHashCode());
            }
        }
    }
}
