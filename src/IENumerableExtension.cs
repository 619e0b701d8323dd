/*
 * Counts a non-generic sequence. It reads ICollection.Count when the source has it; otherwise it
 * enumerates every element.
 */
using System.Collections;
using System.Linq;

namespace Utils {
public static class IEnumerableExtension {
        public static int Count(this IEnumerable source) {
            var coll = source as ICollection;
            if (coll != null) return coll.Count;
            return Enumerable.Count(source.Cast<object>());
        }
    }
}
