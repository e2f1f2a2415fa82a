/*
 * Applies one ordinal, case-ignoring rule to equality, hashing and ordering of strings, so the
 * same instance can serve as a dictionary key comparer and as a sort comparer.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Compares strings ignoring case (ordinal).
    /// </summary>
    public class CaseInsensitiveStringComparer : IEqualityComparer<string>, IComparer<string>
    {
        public static readonly CaseInsensitiveStringComparer Instance = new CaseInsensitiveStringComparer();

        public bool Equals(string x, string y)
        {
            return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(string obj)
        {
            // Null hashes to 0 because StringComparer.GetHashCode throws on null; strings
            // differing only in case hash alike.
            return obj == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }

        public int Compare(string x, string y)
        {
            return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
        }
    }
}
