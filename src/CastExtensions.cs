using System;

namespace Utils {
public static class CastExtensions {
        /// <summary>
        ///     Safe cast with specific type. Will throw exception on unmatched type
        /// </summary>
        /// <typeparam name="T">Type to case to</typeparam>
        /// <param name="obj">object to cast</param>
        /// <returns>cast <paramref name="obj" /> to <see cref="T" /></returns>
        [ContractAnnotation("obj:null=>null;obj:notnull=>notnull")] // ReSharper disable once InconsistentNaming
        public static T SCast<T>([CanBeNull] this object obj) {
            // Plain cast: a mismatched type throws InvalidCastException, and null throws when T is
            // a non-nullable value type.
            return (T) obj;
        }

        /// <summary>
        ///     Safe cast with specific type. Will return <code>null</code> if types in unmatched
        /// </summary>
        /// <typeparam name="T">object to cast</typeparam>
        /// <param name="obj">object to cast</param>
        /// <returns>cast  <paramref name="obj" /> to <see cref="T" />  or <code>null</code></returns>
        [CanBeNull, ContractAnnotation("obj:null=>null")]
        public static T As<T>([CanBeNull] this object obj) where T : class {
            // Returns null both for null input and for a type mismatch, so the two cases cannot be
            // told apart.
            return obj as T;
        }

        /// <summary>
        ///     Returns true if object <paramref name="obj" /> is of the given type <see cref="T" />
        /// </summary>
        public static bool Is<T>([CanBeNull] this object obj) {
            // False for null, whatever T is.
            return obj is T;
        }
    }
}
