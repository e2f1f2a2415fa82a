/*
 * Keeps a weak mapping from each microscope to an owner object, so neither side is kept alive by
 * the map. Entries whose microscope or owner has been collected are removed lazily during lookups.
 * Setting a null owner deletes the entry.
 */
using System;
using System.Collections.Generic;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Application.Inspection;

namespace EVTARA.FIT.FiberChek.Application.ORCA {
    /// <summary>
    /// Contains a map of microscopes to arbitrary owner objects.
    /// Temporary solution for getting a physical device for a microscope.
    /// </summary>
    public class MicroscopeOwnerMap : IMicroscopeOwnerMap {
        #region Privates

        /// <summary>
        /// Both references are weak, so a collected microscope or owner makes the entry dead
        /// instead of keeping the object alive.
        /// </summary>
        private class Entry {
            public WeakReference MicroscopeReference;
            public WeakReference OwnerReference;

            public Entry(IMicroscope microscope, object owner) {
                MicroscopeReference = new WeakReference(microscope);
                OwnerReference = new WeakReference(owner);
            }
        }
        private List<Entry> _entries = new List<Entry>();
        #endregion Privates

        #region IMicroscopeOwnerMap implementation

        public object GetOwner(IMicroscope mic) {
            object owner = null;

            Entry entry = GetEntryForMic(mic);
            // GetEntryForMic only returns live entries, so a null owner normally means no entry
            // exists.
            if (entry != null)
                owner = entry.OwnerReference.Target;

            return owner;
        }

        public void SetOwner(IMicroscope mic, object owner) {
            Entry entry = GetEntryForMic(mic);
            // Existing entry: a non-null owner replaces the owner reference, and null removes the
            // entry. No entry: null is ignored.
            if (entry != null) {
                if (owner != null) {
                    entry.OwnerReference = new WeakReference(owner);
                } else {
                    _entries.Remove(entry);
                }
            } else {
                if (owner != null) {
                    _entries.Add(new Entry(mic, owner));
                }
            }
        }

        public void RemoveOwner(IMicroscope mic) {
            SetOwner(mic, null);        // just have this call SetOwner for now :)
        }

        /// <summary>
        /// Scans from the end so RemoveAt does not shift indices still to be visited. Dead entries
        /// below the match are left until a later scan, and the microscope is matched by reference.
        /// </summary>
        private Entry GetEntryForMic(IMicroscope mic) {
            // work backwards so I can remove entries
            for (int i = _entries.Count-1; i >= 0; i--) {
                if (!_entries[i].MicroscopeReference.IsAlive || !_entries[i].OwnerReference.IsAlive) {
                    _entries.RemoveAt(i);       // remove dead references
                } else if (_entries[i].MicroscopeReference.Target == mic) {
                    return _entries[i];
                }
            }
            return null;
        }

        #endregion IMicroscopeOwnerMap implementation
    }
}
