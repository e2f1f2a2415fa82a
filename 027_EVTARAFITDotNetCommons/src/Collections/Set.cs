using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// A collection of distinct items (adding an item that is already there does nothing).
    /// </summary>
    public class Set<T> : HashSet<T>, ICollection<T>
    {
        public Set()
        {
        }

        public Set(IEqualityComparer<T> comparer)
            : base(comparer)
        {
        }

        public Set(IEnumerable<T> items)
            : base(items)
        {
        }

        public List<T> ToList()
        {
            return new List<T>(this);
        }
    }
}
