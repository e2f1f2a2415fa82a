/*
 * Orders profiles by Name using the culture-sensitive string.CompareTo; a null x or x.Name throws.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.FiberChek.Profiles.FC2Interop
{
    public class ProfileComparerByName : IComparer<Profile>
    {
        #region IComparer<Profile> Members

        public int Compare(Profile x, Profile y)
        {
            return x.Name.CompareTo(y.Name);
        }

        #endregion
    }
}
