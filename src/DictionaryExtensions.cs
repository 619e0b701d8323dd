using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Utils {
public static class DictionaryExtensions {
        /// <summary>
        ///     Transform a collection to dictionary using the given  <paramref name="keyProjection" /> to retrieve
        ///     key from the collection elements, and <paramref name="valueProjection" /> for element value. Merge duplicates
        ///     values.
        /// </summary>
        /// <typeparam name="TSource">Type of the source collection to transform to</typeparam>
        /// <typeparam name="TKey">Type of the key of dictionary to build</typeparam>
        /// <typeparam name="TValue">Type of the dictionary value. Typically is a grouping of <see cref="TSource" /> by key.</typeparam>
        /// <param name="source">Collection to transform. Collection elements will be used for projection of key and value.</param>
        /// <param name="keyProjection">A projection of element to key.</param>
        /// <param name="valueProjection">A projection of element to value.</param>
        /// <returns>Dictionary built upon collection using given projections.</returns>
        public static IDictionary<TKey, TValue> ToDictionarySafe<TSource, TKey, TValue>( this IEnumerable<TSource> source,
            Func<TSource, TKey> keyProjection,
            Func<TSource, TValue> valueProjection ) {
            // The result is a ConcurrentDictionary exposed through IDictionary.
            IDictionary<TKey, TValue> result = new ConcurrentDictionary<TKey, TValue>();
            // source is enumerated outside the try, so a null source throws.
            foreach ( var sourceItem in source ) {
                // An exception from either projection, or a null key rejected by ContainsKey,
                // silently skips that element.
                try {
                    var key = keyProjection(sourceItem);
                    // The first element seen for a key wins. Later elements with the same key are
                    // ignored, not merged.
                    if ( !result.ContainsKey( key ) ) {
                        result.Add( key, valueProjection(sourceItem) );
                    }
                } catch ( Exception ) { }
            }
            return result;
        }
    }
}
