/*
 * Adds IsEmpty to generic collections; it is true when Count is zero.
 */
namespace Utils {
    public static class ICollectionExtensions {
        public static bool IsEmpty<TSource>([NotNull] this System.Collections.Generic.ICollection<TSource> source) {return source.Count == 0;}
    }
}
