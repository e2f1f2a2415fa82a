using System;
using System.Collections.Generic;
using System.Linq;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.FiberChek.Reports;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    /// <summary>
    /// ProfileSetupHelper is a working (temporary) copy of a ProfileStore.
    /// </summary>
    public class ProfileSetupHelper : IProfileStore, IDisposable
    {
        #region Fields
        /// <summary>
        /// Guards Dispose so a second call returns at once instead of touching the fields it has
        /// already set to null.
        /// </summary>
        private bool _disposed = false;                         // Dispose() called.
        private IProfileStore _sourceStore;                     // Original source of data.
        private Dictionary<long, InspectionProfile> _sourceMap; // UID -> profile in store.
        private Dictionary<long, InspectionProfile> _copyMap;   // UID -> profile in this helper.
        /// <summary>
        /// Grouped by name rather than UID, so a later save under the same name can pass every
        /// deleted profile with that name to the store as deletions.
        /// </summary>
        private IDictionary<string, List<InspectionProfile>> _deletedProfiles;  // Names -> profiles.
        /// <summary>
        /// Profiles in this list came from callers, not from Clone, so Dispose leaves them alone.
        /// </summary>
        private List<InspectionProfile> _addedProfiles;         // Profiles in copyMap and not in sourceMap.
        #endregion

        #region Properties
        /// <summary>
        /// Gets an array of existing name strings for all profiles known by this setup helper.
        /// </summary>
        public string[] ExistingNames
        {
            // Reads the copy map, so names of deleted profiles drop out and names of added ones
            // appear before anything is committed.
            get { return _copyMap.Values.Select(p => p.Name).ToArray(); }
        }
        #endregion

        #region Life Cycle
        /// <summary>
        /// Initializes the object.
        /// </summary>
        /// <param name="sourceStore">The store to clone from.</param>
        public ProfileSetupHelper(IProfileStore sourceStore)
        {
            _sourceStore = sourceStore;

            var sourceProfiles = _sourceStore.GetProfiles();
            _sourceMap = sourceProfiles.ToDictionary(p => p.UID);

            // Each profile is cloned with the same UID so the copy map and the source map can be
            // matched key for key. Edits go to the clones and the source objects stay as loaded
            // until a save or commit.
            _copyMap = sourceProfiles.Select(p => p.Clone(true)).ToDictionary(p => p.UID);

            // Indexing a missing name here is expected to add an empty list, which is what lets
            // DeleteProfile add without checking first.
            _deletedProfiles = new AutoAddDictionary<string, List<InspectionProfile>>();
            _addedProfiles = new List<InspectionProfile>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Deletes a profile from this setup helper.
        /// </summary>
        /// <param name="profile">The profile to delete.</param>
        public void DeleteProfile(InspectionProfile profile)
        {
            // The profile is still recorded under its name even when its UID was not in the copy
            // map, so deleting twice lists it twice.
            _deletedProfiles[profile.Name].Add(profile);
            _copyMap.Remove(profile.UID);
        }

        /// <summary>
        /// Saves a profile to this setup helper.
        /// </summary>
        /// <param name="profile">The profile to save.</param>
        public void SaveProfile(InspectionProfile profile)
        {
            List<InspectionProfile> toProcess = new List<InspectionProfile>();
            // Deleted profiles are passed on only when they share the saved profile's name. This
            // lets one commit replace a deleted profile with a new one of the same name. The
            // deleted list is not cleared afterwards.
            if (_deletedProfiles.ContainsKey(profile.Name))
            {
                foreach (InspectionProfile deleted in _deletedProfiles[profile.Name])
                {
                    toProcess.Add(deleted);
                }
            }

            // A UID not seen before is treated as a new profile and kept by reference, not cloned.
            if (!_copyMap.ContainsKey(profile.UID))
            {
                _copyMap.Add(profile.UID, profile);
                _addedProfiles.Add(profile);
            }

            // NOW DOUBLE CHECK... If sourceMap also has a profile with the same ID in it, actually
            // modify the "source" object and not the saved one. We don't have to worry about the
            // source store's ID tracking collection because it doesn't change.
            InspectionProfile toSave = profile;
            // A UID that also exists in the source is written onto the source object, so the store
            // receives the instance it already holds and not this helper's clone.
            if (_sourceMap.ContainsKey(profile.UID))
            {
                // Copy the properties of 'profile' into it, then mark it as modified.
                InspectionProfile sourceProfile = _sourceMap[profile.UID];
                // Passing false leaves the source object's ID unchanged, unlike the full commit
                // below, which passes true.
                sourceProfile.CopyFrom(profile, false);

                sourceProfile.Metadata.AuxInfo.Set("IsModified", true);

                toSave = sourceProfile;   // change the object for real.
            }

            // Save the changes to the source store right away.
            _sourceStore.CommitChanges(new[] { toSave }, toProcess);
        }
        
        /// <summary>
        /// Returns a snapshot array, so callers can enumerate it while profiles are added or
        /// deleted.
        /// </summary>
        public IEnumerable<InspectionProfile> GetProfiles()
        {
            return _copyMap.Values.ToArray();
        }

        /// <summary>
        /// Event is raised when changes have been committed.
        /// </summary>
        public event EventHandler ChangesCommitted;

        /// <summary>
        /// The event is raised only after the source store returns. If the store throws, listeners
        /// are not told.
        /// </summary>
        public void CommitChanges(IEnumerable<InspectionProfile> savedProfiles, IEnumerable<InspectionProfile> deletedProfiles)
        {
            _sourceStore.CommitChanges(savedProfiles, deletedProfiles);

            // Raise the event since material changes were made.
            if (ChangesCommitted != null)
            {
                ChangesCommitted(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Commits every profile still in the copy map, changed or not, together with every profile
        /// ever deleted through this helper.
        /// </summary>
        public void CommitChanges()
        {
            List<InspectionProfile> deleted = new List<InspectionProfile>();
            foreach (List<InspectionProfile> profiles in _deletedProfiles.Values)
            {
                deleted.AddRange(profiles);
            }

            List<InspectionProfile> saved = new List<InspectionProfile>();
            foreach (InspectionProfile profile in _copyMap.Values)
            {
                if (_sourceMap.ContainsKey(profile.UID))
                {
                    InspectionProfile update = _sourceMap[profile.UID];
                    // True copies the ID as well, so the store matches the update to its existing
                    // entry.
                    update.CopyFrom(profile, true); // copy the ID as well so that it updates on commit
                    saved.Add(update);
                }
                else
                {
                    // Profiles with no source counterpart are committed as the same objects that
                    // were added.
                    saved.Add(profile);
                }
            }

            CommitChanges(saved, deleted);
        }
        /// <summary>
        /// Add a new profile if it doesn't already exist.
        /// </summary>
        /// <param name="profile"></param>
        public void AddProfile(InspectionProfile profile)
        {
            if (!_copyMap.ContainsKey(profile.UID))
            {
                _copyMap.Add(profile.UID, profile);
                _addedProfiles.Add(profile);
            }
        }
        #endregion

        #region IDisposable INTERFACE
        /// <summary>
        /// Cleans up resources used by the setup helper. It is safer to let GC clean up the helper
        /// rather than to use Dispose().
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;

            // The source objects are backed elsewhere, so only the copies made by this helper
            // are disposed. The lists are cleaned up.
            _sourceMap.Clear();
            // Added profiles belong to the caller, so only clones made in the constructor are
            // disposed. Source profiles are only unlinked.
            foreach (var profile in _copyMap.Values.Except(_addedProfiles))
            {
                profile.Dispose();
            }

            _copyMap.Clear();
            _addedProfiles.Clear();
            _deletedProfiles.Clear();

            _sourceMap = null;
            _copyMap = null;
            _deletedProfiles = null;
            _sourceStore = null;
        }
        #endregion
    }
}
