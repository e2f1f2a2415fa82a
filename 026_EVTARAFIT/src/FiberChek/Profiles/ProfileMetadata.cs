using System;
using EVTARA.FIT.DotNetCommons.Collections;
using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.Microscopes;

namespace EVTARA.FIT.FiberChek.Profiles
{
    /// <summary>
    /// Per-microscope association, activity and sort order of a profile, its edit state, and a bag of
    /// extra values (AuxInfo) that callers use to mark a profile, e.g. "IsModified".
    /// </summary>
    public abstract class ProfileMetadata : ICopyable<ProfileMetadata>
    {
        /// <summary>
        /// Backs AuxInfo. It is not written with the profile.
        /// </summary>
        protected PropertyBag _propertyBag = new PropertyBag();

        public abstract ProfileMetadata Clone();

        public abstract void CopyFrom(ProfileMetadata other);

        public abstract IIndexer<MicroscopeType, bool> IsActive { get; protected set; }

        public abstract IIndexer<MicroscopeType, bool> IsAssociated { get; protected set; }

        public abstract IIndexer<MicroscopeType, int> SortIndex { get; protected set; }

        /// <summary>
        /// True when the profile's name differs from the name it was loaded with.
        /// </summary>
        public abstract bool NameChanged { get; }

        public abstract void CommitChanges();

        public abstract void RevertChanges();

        /// <summary>
        /// Gets set to true when this is a new profile that hasn't been saved to its store yet.
        /// </summary>
        public bool IsNewProfile { get; set; }

        /// <summary>
        /// Gets set to true when this is a new profile that was created by copying another profile.
        /// </summary>
        public bool IsCopy { get; set; }

        public IPropertyBag AuxInfo
        {
            get { return _propertyBag; }
        }
    }
}
