/*
 * A collection of Profile objects that can be enumerated, looked up by name, added to, counted and
 * tested for membership, with a ProfileAdded event.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Profiles.FC2Interop
{
    public interface IProfileCollection : IEnumerable<Profile>
    {
        event Action<Profile> ProfileAdded;

        Profile this[string profileName] { get; }

        void Add(Profile newProfile);

        int Count { get; }

        bool ContainsProfile(Profile profile);
    }
}
