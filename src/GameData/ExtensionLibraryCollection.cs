/*
 * Keyed collection of extension libraries indexed by InvariantName, using the default
 * case-sensitive string comparer.
 */
using System.Collections.ObjectModel;

namespace Utils.GameData
{
    public class ExtensionLibraryCollection : KeyedCollection<string, ExtensionLibrary>
    {
        protected override string GetKeyForItem(ExtensionLibrary item)
        {
            return item.InvariantName;
        }
    }
}
