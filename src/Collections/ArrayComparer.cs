/*
 * Orders arrays lexicographically: elements are compared pairwise up to the shorter length, and
 * the first nonzero result decides.
 */
using System;
using System.Collections.Generic;

namespace Utils.Collections
{
     internal class ArrayComparer<T> : IComparer<T[]> where T : IComparable<T>
    {
        public int Compare(T[] x, T[] y)
        {
            var count = Math.Min(x.Length, y.Length);
            for (int i = 0; i < count; i++)
            {
                var comparison = x[i].CompareTo(y[i]);
                if (comparison != 0) return comparison;
            }
            // With equal prefixes the shorter array sorts first, so {1,2} comes before {1,2,0}.
            return x.Length.CompareTo(y.Length);
        }
    }
}
