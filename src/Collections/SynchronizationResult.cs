using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Utils.Collections
{
    /// <summary>
    ///     Represents results of compairing one collection with another. Contains changed, deleted and inserted items.
    /// </summary>
    /// <typeparam name="TItem">Type of the items in the collection</typeparam>
    [DebuggerDisplay("Added: {Added.Count}; Removed: {Removed.Count}; Changed: {Changed.Count}; Rest: {Unchanged.Count}", Name = "Items")]
    public class SynchronizationResult<TItem>
    {
        /// <summary>
        ///     Creats instance of the object with empty collections.
        /// </summary>
        public SynchronizationResult() : this(Enumerable.Empty<TItem>(), Enumerable.Empty<TItem>(), Enumerable.Empty<Tuple<TItem, TItem>>(), Enumerable.Empty<TItem>()) {}

        /// <summary>
        ///     Creates instance of the object with specified results.
        /// </summary>
        /// <param name="newItems">Inserted items.</param>
        /// <param name="deletedItems">Removed items.</param>
        /// <param name="changed">Changed pairs where Item1 is a changed and unchanged object and Item2 is a changed version.</param>
        /// <param name="unchangedItems">Unchanged element</param>
        public SynchronizationResult(IEnumerable<TItem> newItems,
                                            IEnumerable<TItem> deletedItems,
                                            IEnumerable<Tuple<TItem, TItem>> changed,
                                            IEnumerable<TItem> unchangedItems)
        {
            // Each input is copied into a HashSet, so duplicate entries collapse to one and the
            // counts reflect distinct items.
            Added   = new HashSet<TItem>(newItems);
            Removed = new HashSet<TItem>(deletedItems);
            // Tuple equality compares both components, so the same pair passed twice is stored
            // once.
            Changed = new HashSet<Tuple<TItem, TItem>>(changed);
            Unchanged = new HashSet<TItem>(unchangedItems);
        }

        /// <summary>
        ///     Gets or sets list of inserted items.
        /// </summary>
        public ISet<TItem> Added { get; set; }

        /// <summary>
        ///     Gets or sets list of deleted items.
        /// </summary>
        public ISet<TItem> Removed { get; set; }

        /// <summary>
        ///     Gets or sets number of pairs.
        /// </summary>
        /// <remarks>
        ///     First item in the pair Tuple contains changed values and the latest contains current item value.
        /// </remarks>
        public ISet<Tuple<TItem,TItem>> Changed { get; set; }

        /// <summary>
        ///     Gets or sts set of unchanged items
        /// </summary>
        public ISet<TItem> Unchanged { get; set; }

        /// <summary>
        ///     Gets the value indicating existance of changes.
        /// </summary>
        public bool HasChanges { get { return Added.Count > 0 || Removed.Count > 0 || Changed.Count > 0; } }
    }
}
