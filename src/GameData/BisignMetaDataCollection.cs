/*
 * Keyed collection of BisignMetadata indexed by FileName, compared case-insensitively with the
 * invariant culture; adding a second item with an equal name throws.
 */
using System;
using System.Collections.ObjectModel;

namespace Utils.GameData
{
    public class BisignMetaDataCollection : KeyedCollection<string, BisignMetadata>
    {
        public BisignMetaDataCollection() : base(StringComparer.InvariantCultureIgnoreCase)
        {
        }

        protected override string GetKeyForItem(BisignMetadata item)
        {
            return item.FileName;
        }
    }
}
