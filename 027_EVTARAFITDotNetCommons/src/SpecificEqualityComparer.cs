using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Compares two objects by the equality of their own (runtime) type: equal only when both are null, or
    /// both are of the same type and Equals says so.
    /// </summary>
    public class SpecificEqualityComparer : IEqualityComparer<object>
    {
        public static readonly SpecificEqualityComparer Instance = new SpecificEqualityComparer();

        public new bool Equals(object x, object y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x == null || y == null || x.GetType() != y.GetType()) return false;
            return x.Equals(y);
        }

        public int GetHashCode(object obj)
        {
            return obj == null ? 0 : obj.GetHashCode();
        }
    }
}
