/*
 * Closed interval over any IComparable<T> whose bounds are set freely with no checks, so IsValid
 * tells whether Min <= Max. Both ends count as inside: [1, 5] contains 1 and 5.
 */
using System;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// A closed range [Min, Max].
    /// </summary>
    [Serializable]
    public class Range<T> where T : IComparable<T>
    {
        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; set; }
        public T Max { get; set; }

        /// <summary>True when Min is not above Max.</summary>
        public bool IsValid()
        {
            return Min.CompareTo(Max) <= 0;
        }

        public bool ContainsValue(T value)
        {
            return Min.CompareTo(value) <= 0 && value.CompareTo(Max) <= 0;
        }

        public bool ContainsRange(Range<T> range)
        {
            // The validity checks matter: [1, 5] holds both 4 and 2, yet it must not contain the
            // inverted [4, 2].
            return IsValid() && range.IsValid() && ContainsValue(range.Min) && ContainsValue(range.Max);
        }

        public override string ToString()
        {
            return "[" + Min + ", " + Max + "]";
        }
    }
}
