/*
 * A mutable two-value holder with value equality, so pairs can serve as composite dictionary keys;
 * First and Second are aliases of Item1 and Item2.
 */
using System;
using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    /// <summary>
    /// Two values; equal when both values are equal.
    /// </summary>
    [Serializable]
    public class Pair<TFirst, TSecond>
    {
        public Pair(TFirst first, TSecond second)
        {
            Item1 = first;
            Item2 = second;
        }

        public TFirst Item1 { get; set; }
        public TSecond Item2 { get; set; }

        public TFirst First { get { return Item1; } set { Item1 = value; } }

        public TSecond Second { get { return Item2; } set { Item2 = value; } }

        public override bool Equals(object obj)
        {
            var other = obj as Pair<TFirst, TSecond>;
            return other != null && EqualityComparer<TFirst>.Default.Equals(Item1, other.Item1) && EqualityComparer<TSecond>.Default.Equals(Item2, other.Item2);
        }

        public override int GetHashCode()
        {
            // Multiplication binds before XOR and a null value counts as 0, so hashes 1 and 2 give
            // 1*397 ^ 2 = 399; changing an item while the pair is a key leaves it in the wrong
            // bucket.
            return (Item1 == null ? 0 : Item1.GetHashCode()) * 397 ^ (Item2 == null ? 0 : Item2.GetHashCode());
        }
    }
}
