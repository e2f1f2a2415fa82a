using System;
using System.Collections;
using System.Collections.Generic;

namespace EVTARA.FIT.Applications.Utils
{
    /// <summary>
    /// Handles the ability to keep references alive from one object to a set of other objects.
    /// This is a replacement for building a set of code that synchronizes the life span of one
    /// object to a collection of children objects.
    /// </summary>
    /// <remarks>
    /// The shared data state is protected by a lock against thread access problems,
    /// and entries are indexed by the owner's hash code to support O(1) lookups.
    /// 
    /// USE OF THIS CLASS REQUIRES THAT YOU CALL 'Remove' IN ALL CASES WHERE YOU CALL 'Add'.
    /// </remarks>
    public class KeepAliveRefs
    {
        #region Constants

        /// <summary>
        /// Default purge interval is 10 seconds. Change it before the first Add for the new
        /// interval to apply from the start.
        /// </summary>
        private static int _PurgeIntervalMS = 10000;

        #endregion

        #region Const Fields

        private static object _Lock = new object();

        #endregion

        #region Fields

        private static IDictionary _Entries;
        private static System.Timers.Timer _Timer;

        #endregion

        #region Methods

        /// <summary>
        /// Add a new reference.
        /// </summary>
        /// <param name="owner">The lead object that may disappear prior to the referenced objects.</param>
        /// <param name="reference">An object reference that we want to keep alive.</param>
        public static void Add(object owner, object reference)
        {
            // None should be null
            if (owner == null || reference == null)
                return;
            
            // And we do not want any value types
            if (owner is ValueType || reference is ValueType)
                return;

            // Initialize the dictionary if necessary
            if (_Entries == null)
                _Entries = new Hashtable();

            // Initialize the purge timer if necessary
            if (_Timer == null)
            {
                // A System.Timers.Timer raises Elapsed on a thread-pool thread, so purging always
                // runs under _Lock.
                _Timer = new System.Timers.Timer(_PurgeIntervalMS);
                _Timer.Elapsed += new System.Timers.ElapsedEventHandler(_Timer_Elapsed);
            }

            // Get the hash code, that's how we key the entries
            int hashCode = owner.GetHashCode();
            Entry entry = null;

            // Protect the _Entries object
            lock (_Lock)
            {
                // Retrieve if it exists in the index
                if (_Entries.Contains(hashCode))
                    entry = _Entries[hashCode] as Entry;
                while (entry != null && !object.ReferenceEquals(entry.Owner.Target, owner))
                    entry = entry.Next;

                // Otherwise create
                if (entry == null)
                {
                    entry = new Entry();
                    // The owner is held only weakly, so registering here does not keep it alive.
                    entry.Owner = new WeakReference(owner);
                    entry.HashCode = hashCode;
                    entry.Next = _Entries[hashCode] as Entry;
                    _Entries[hashCode] = entry;
                }

                // Add the reference
                entry.References.Add(reference);
            }

            // Start the timer if necessary
            if (!_Timer.Enabled)
                _Timer.Start();
        }

        /// <summary>
        /// Remove a reference from the collection.
        /// </summary>
        /// <param name="owner">The object that was previously provided to the "Add" method.</param>
        /// <param name="reference">The object that was previously provided to the "Add" method.</param>
        public static void Remove(object owner, object reference)
        {
            // None should be null
            if (owner == null || reference == null)
                return;

            // Also, none should be value types
            if (owner is ValueType || reference is ValueType)
                return;

            // Sanity
            if (_Entries == null)
                return;

            // Get the hash
            int hashCode = owner.GetHashCode();

            // Protect the _Entries object
            lock (_Lock)
            {
                // Remove from the index if it exists
                Entry entry = _Entries[hashCode] as Entry;
                while (entry != null && !object.ReferenceEquals(entry.Owner.Target, owner))
                    entry = entry.Next;
                if (entry != null)
                    entry.References.Remove(reference);
            }
        }

        /// <summary>
        /// Purges entries whose owner is no longer alive immediately.
        /// </summary>
        public static void PurgeNow()
        {
            // Runs the purge synchronously on the caller's thread.
            if (_Entries != null)
                TryPurge();
        }

        #endregion

        #region Gets/Sets

        /// <summary>
        /// Get or set the purge interval in milliseconds.
        /// </summary>
        public static int PurgeIntervalMS
        {
            get { return _PurgeIntervalMS; }
            set
            {
                // The timer interval must be greater than zero, or System.Timers.Timer throws
                // ArgumentException.
                if (_PurgeIntervalMS != value)
                {
                    _PurgeIntervalMS = value;
                    if (_Timer != null)
                        _Timer.Interval = value;
                }
            }
        }

        #endregion

        #region Event Handlers

        private static void _Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            TryPurge();
        }

        #endregion

        #region Private Methods

        private static void TryPurge()
        {
            try
            {
                lock (_Lock)
                {
                    List<int> _expired = null;
                    // Expired keys are collected first because a Hashtable cannot be changed while
                    // its Keys are being enumerated.
                    foreach (int key in _Entries.Keys)
                    {
                        Entry head = _Entries[key] as Entry;
                        Entry prev = head;
                        while (prev.Next != null)
                        {
                            if (!prev.Next.Owner.IsAlive)
                                prev.Next = prev.Next.Next;
                            else
                                prev = prev.Next;
                        }
                        if (!head.Owner.IsAlive)
                        {
                            if (_expired == null)
                                _expired = new List<int>();
                            _expired.Add(key);
                        }
                    }

                    if (_expired != null)
                        foreach (int key in _expired)
                        {
                            Entry next = (_Entries[key] as Entry).Next;
                            if (next != null)
                                _Entries[key] = next;
                            else
                                _Entries.Remove(key);
                        }

                    // The timer stops once nothing is tracked. The next Add starts it again.
                    if (_Entries.Count == 0 && _Timer != null)
                        _Timer.Stop();
                }
            }
            catch
            {
            }
        }

        private class Entry
        {
            public WeakReference Owner;
            public int HashCode;
            public ArrayList References = new ArrayList();
            public Entry Next;
        }

        #endregion


    }
}
