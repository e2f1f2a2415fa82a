/*
 * Two stateless comparers, each shared through a static Instance field: one matches strings
 * ordinally while ignoring case, and the other compares by reference identity.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// String equality ignoring case.
    /// </summary>
    public class AnyCaseStringComparer : IEqualityComparer<string>, IComparer<string>
    {
        public static readonly AnyCaseStringComparer Instance = new AnyCaseStringComparer();

        public bool Equals(string x, string y) { return string.Equals(x, y, StringComparison.OrdinalIgnoreCase); }
        /// <summary>
        /// Matching is ordinal and ignores case, without culture rules; null hashes to 0 because
        /// the StringComparer would throw on null.
        /// </summary>
        public int GetHashCode(string obj) { return obj == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj); }
        /// <summary>
        /// null sorts before any string.
        /// </summary>
        public int Compare(string x, string y) { return string.Compare(x, y, StringComparison.OrdinalIgnoreCase); }
    }
}

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Compares by reference identity, whatever Equals the type defines.
    /// </summary>
    public class ReferenceEqualityComparer<T> : IEqualityComparer<T> where T : class
    {
        public static readonly ReferenceEqualityComparer<T> Instance = new ReferenceEqualityComparer<T>();

        public bool Equals(T x, T y) { return ReferenceEquals(x, y); }
        /// <summary>
        /// Uses the identity hash and ignores any GetHashCode override, which keeps it consistent
        /// with ReferenceEquals in Equals.
        /// </summary>
        public int GetHashCode(T obj) { return RuntimeHelpers.GetHashCode(obj); }
    }
}
