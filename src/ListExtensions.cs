/*
 * List helpers. RemoveAndFill removes an element without shifting the rest: it copies the last
 * element into the freed slot and drops the last position, so the order of the list changes. The
 * other helpers add items in bulk, replace the contents, or remove every element that matches. All
 * public members except RemoveAll reject a null list with ArgumentNullException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Utils {
public static class ListExtensions {
        /// <summary>
        /// Removes only the first element that matches. Example: [a,b,c,d] with b matching becomes
        /// [a,d,c]. Returns false when nothing matches.
        /// </summary>
        public static bool RemoveAndFill<T>( this IList<T> list, Func<T, bool> removalCondition ) {
            if ( list == null ) throw new ArgumentNullException( "list" );
            for ( var i = 0; i < list.Count; i++ ) {
                if ( removalCondition(list[i]) ) {
                    // When the match is already the last element, no copy is needed and it is
                    // simply removed.
                    var leftIdx = list.Count - 1;
                    if ( i < leftIdx ) {
                        list[i] = list[leftIdx];
                    }
                    list.RemoveAt( leftIdx );
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// IndexOf finds the first equal element; only that one is removed.
        /// </summary>
        public static bool RemoveAndFill<T>( this IList<T> list, T item ) {
            if ( list == null ) throw new ArgumentNullException( "list" );
            var idx = list.IndexOf( item );
            if ( idx == -1 ) {
                return false;
            }
            list.RemoveAndFill( idx );
            return true;
        }

        /// <summary>
        /// Same swap-with-last removal by index; idx must be a valid position in the list.
        /// </summary>
        private static void RemoveAndFill<T>( this IList<T> list, int idx ) {
            if ( list == null ) throw new ArgumentNullException( "list" );
            var leftIdx = list.Count - 1;
            if ( idx < leftIdx ) {
                list[idx] = list[leftIdx];
            }
            list.RemoveAt( leftIdx );
        }

        /// <summary>
        /// Non-generic twin of the index overload, used for IList instances.
        /// </summary>
        public static void RemoveAndFill( this IList list, int idx ) {
            if ( list == null ) throw new ArgumentNullException( "list" );
            var leftIdx = list.Count - 1;
            if ( idx < leftIdx ) {
                list[idx] = list[leftIdx];
            }
            list.RemoveAt( leftIdx );
        }

        /// <summary>
        /// Appends items in enumeration order after the existing elements.
        /// </summary>
        public static void AddRange<T>( this IList<T> list, IEnumerable<T> items ) {
            if ( list == null ) throw new ArgumentNullException( "list" );
            if ( items == null ) throw new ArgumentNullException( "items" );
            foreach ( var item in items ) {
                list.Add( item );
            }
        }

        /// <summary>
        /// Clears the list first, so afterwards it holds exactly the items from items.
        /// </summary>
        public static void SetRange<T>( this IList<T> list, IEnumerable<T> items ) {
            if ( list == null ) throw new ArgumentNullException( "list" );
            if ( items == null ) throw new ArgumentNullException( "items" );
            list.Clear();
            foreach ( var item in items ) {
                list.Add( item );
            }
        }

        public static void RemoveWhere<T>( [NotNull] this IList<T> list, [NotNull] Func<T, bool> predicate ) {
            if (list == null) throw new ArgumentNullException("list");
            if (predicate == null) throw new ArgumentNullException("predicate");
            // ToArray takes a snapshot of the matches before anything is removed, so the list is
            // not changed while Where is still enumerating it. Each element in the snapshot then
            // removes one occurrence, which removes all matches.
            list.RemoveAll(list.Where(predicate).ToArray());
        }

        /// <summary>
        ///     Remove items from this list
        /// </summary>
        public static void RemoveAll<T>( [NotNull] this IList<T> list, [NotNull] ICollection<T> itemsToRemove ) {
            // Remove deletes the first equal occurrence for each item. Items that are not in the
            // list are ignored.
            foreach ( var t in itemsToRemove )
                list.Remove( t );
        }
    }
}
