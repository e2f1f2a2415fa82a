/*
 * Keeps Profile objects in a dictionary keyed by Name, so each name appears at most once. Add
 * rejects a repeated name and raises ProfileAdded. The constructor and writes through
 * InternalDictionary overwrite silently and raise nothing. Enumeration yields the stored values.
 */
using System;
using System.Collections.Generic;
namespace EVTARA.FIT.FiberChek.Profiles.FC2Interop
{
    public class ProfileCollection : IProfileCollection
    {
        public event Action<Profile> ProfileAdded;

        public ProfileCollection()
        {
            m_internalDictionary = new Dictionary<string, Profile>();
        }

        /// <summary>
        /// If two profiles share a Name, the later one replaces the earlier one.
        /// </summary>
        public ProfileCollection(IEnumerable<Profile> profiles)
            : this()
        {
            foreach (Profile p in profiles)
                m_internalDictionary[p.Name] = p;
        }

        /// <summary>
        /// A name that is not present throws KeyNotFoundException.
        /// </summary>
        public Profile this[string profileName]
        {
            get { return m_internalDictionary[profileName]; }
        }

        public void Add(Profile newProfile)
        {
            if (m_internalDictionary.ContainsKey(newProfile.Name))
                throw new ArgumentException(string.Format("This collection already contains the profile \"{0}\".", newProfile.Name));

            m_internalDictionary[newProfile.Name] = newProfile;

            // Raised only after the profile is stored, so handlers can already look it up by name.
            if(ProfileAdded != null)
                ProfileAdded(newProfile);
        }

        public int Count
        {
            get { return m_internalDictionary.Count; }
        }

        public bool ContainsProfile(Profile profile)
        {
            return m_internalDictionary.ContainsKey(profile.Name);
        }

        /// <summary>
        /// Writes made here skip Add's duplicate check and the ProfileAdded event; ProfileUtils
        /// fills collections this way.
        /// </summary>
        public IDictionary<string, Profile> InternalDictionary
        {
            get { return m_internalDictionary; }
        }

        #region Private Stuff
        private IDictionary<string, Profile> m_internalDictionary;
        #endregion

        #region IEnumerable Members

        public IEnumerator<Profile> GetEnumerator()
        {
            return m_internalDictionary.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_internalDictionary.Values.GetEnumerator();
        }

        #endregion
    }
}
