/*
 * Groups the files found for one extension library under its invariant name and answers each query
 * by scanning Files on every call, so the results follow changes to the set.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Utils.IO.PortableExecutable;

namespace Utils.GameData
{
    [DebuggerDisplay("{InvariantName} - 32:{Has32Bit}, 64:{Has64Bit}")]
    public class ExtensionLibrary
    {
        public string InvariantName { get; set; }

        /// <summary>
        /// ExtensionLibraryFile does not override Equals, so this set compares by reference, and
        /// two objects for the same path are both kept.
        /// </summary>
        public ISet<ExtensionLibraryFile> Files { get; private set; }

        public bool Has32Bit
        {
            get { return Files.Any(t => t.IsCorrect32Bit); }
        }

        public bool Has64Bit
        {
            get { return Files.Any(t => t.IsCorrect64Bit); }
        }

        /// <summary>
        /// True if has file(s) that are correct according to naming and bitness.
        /// </summary>
        public bool IsCorrect
        {
            get
            {
                // An empty set is not correct here, unlike HasCorrect(), which uses All and so
                // returns true when there are no files.
                return Files.Any() && Files.All(t=>t.IsCorrect);
            }
        }

        /// <summary>
        /// True if has any file that is not <see cref="IsCorrect"/>.
        /// </summary>
        public bool IsCorrupted
        {
            // Same result as HasCorrupted(); both are false for an empty set, so a library with no
            // files is neither correct nor corrupted.
            get { return Files.Any(t => !t.IsCorrect); }
        }

        /// <summary>
        /// Counts files of the given bitness whatever their status; HasCorrect(bitness) also
        /// requires status Ok.
        /// </summary>
        public bool Has(Bitness bitness)
        {
            return Files.Any(t=>t.Bitness == bitness);
        }

        public bool Has()
        {
            return Files.Any();
        }

        public bool HasCorrect(Bitness bitness)
        {
            return Files.Any(t => t.Bitness == bitness && t.IsCorrect);
        }

        public bool HasCorrect()
        {
            return Files.All(t=>t.IsCorrect);
        }

        public bool HasCorrupted(Bitness bitness)
        {
            return Files.Any(t => t.Bitness == bitness && !t.IsCorrect);
        }

        public bool HasCorrupted()
        {
            return Files.Any(t=>!t.IsCorrect);
        }

        public ExtensionLibrary(string invariantName)
        {
            InvariantName = invariantName;
            Files = new HashSet<ExtensionLibraryFile>();
        }
    }
}
