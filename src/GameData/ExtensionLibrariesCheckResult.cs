/*
 * Outcome of one ExtensionLibrariesChecker.Check run: the extension libraries found, the other
 * DLLs, and flags that Check ORs across libraries to show whether any library has a correct 32-bit
 * or 64-bit file, or only one of the two.
 */
using System.Collections.Generic;

namespace Utils.GameData
{
    public class ExtensionLibrariesCheckResult
    {
        public ExtensionLibraryCollection ExtensionLibraries { get; private set; }
        public ISet<ExtensionLibraryFile> OtherLibraries { get; private set; }
        public bool Any64BitOnly { get; set; }
        public bool Any32BitOnly { get; set; }
        public bool Any64Bit { get; set; }
        public bool Any32Bit { get; set; }
        public bool AnyLibraries { get; set; }

        public ExtensionLibrariesCheckResult()
        {
            ExtensionLibraries = new ExtensionLibraryCollection();
            OtherLibraries = new HashSet<ExtensionLibraryFile>();
        }
    }
}
