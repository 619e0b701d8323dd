/*
 * Scans the top level of a folder for DLLs and sorts them by whether they export an RVExtension
 * entry point. Extension DLLs are grouped into libraries under a name made by
 * GetNormalizedFilename with "_x64" as the suffix, and every other DLL is only listed. A second
 * pass looks up each library's expected 32-bit file (no suffix) and 64-bit file ("_x64") and gives
 * each file it finds an ElfStatus. A last pass folds the per-library results into the summary
 * flags.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utils.IO.PortableExecutable;

namespace Utils.GameData
{
    public class ExtensionLibrariesChecker
    {
        public ExtensionLibrariesCheckResult Check(string modFolderPath)
        {
            var result = new ExtensionLibrariesCheckResult();
            var libraries = new ExtensionLibraryCollection();
            // Keyed by full path, case-insensitively, so the second pass can reuse a parse result
            // when its combined path equals the enumerated full name.
            var peInformations = new Dictionary<string, PeInfo>(StringComparer.InvariantCultureIgnoreCase);
            var invariantNames = new HashSet<string>();
            var dir = new DirectoryInfo(modFolderPath);
            foreach (var file in dir.EnumerateFiles("*.dll", SearchOption.TopDirectoryOnly))
            {
                var pe = PortableExecutableParser.Parse(file.FullName);
                peInformations.Add(file.FullName, pe);
                if (ContainsRealVirtualityExtension(pe))
                {
                    var invariantName = GetInvariantName(file);
                    invariantNames.Add(invariantName);
                    // The plain and "_x64" file of one library can yield the same invariant name,
                    // and only the first one found creates the entry.
                    if (!libraries.Contains(invariantName))
                    {
                        libraries.Add(new ExtensionLibrary(invariantName));
                    }
                }
                else
                {
                    result.OtherLibraries.Add(new ExtensionLibraryFile(file.FullName, pe.Bitness, pe.IsPortableExecutable ? ElfStatus.Ok : ElfStatus.NoPortableExecutable));
                }
            }

            var bitnesses = new[] { Bitness.Bit32, Bitness.Bit64 };
            foreach (var extensionLibrary in libraries)
            {
                var name = extensionLibrary.InvariantName;
                foreach (var bitness in bitnesses)
                {
                    // Example: library "foo" in folder D is looked up as D\foo.dll for Bit32 and
                    // as D\foo_x64.dll for Bit64.
                    var fileName = Path.Combine(modFolderPath, name + GetSuffix(bitness) + ".dll");

                    if (File.Exists(fileName))
                    {
                        // A path that was not recorded in the first pass, for instance because it
                        // is spelled differently, is parsed again here.
                        var pe = peInformations.ContainsKey(fileName) ? peInformations[fileName] : PortableExecutableParser.Parse(fileName);
                        var fileLibraryBitness = pe.Bitness;
                        ElfStatus status;
                        // The checks run in order, so a file reports the first failing reason: not
                        // a PE, then no extension export, then a parsed bitness that differs from
                        // the one its name implies.
                        if (!pe.IsPortableExecutable)
                        {
                            status = ElfStatus.NoPortableExecutable;
                        }
                        else if (!ContainsRealVirtualityExtension(pe))
                        {
                            status = ElfStatus.NoRvExtension;
                        }
                        else if(fileLibraryBitness != bitness)
                        {
                            status = ElfStatus.WrongBitness;
                        }
                        else
                        {
                            status = ElfStatus.Ok;
                        }
                        // The file is recorded under the bitness its name implies, not the parsed
                        // one; a WrongBitness file therefore counts as neither a correct 32-bit
                        // nor a correct 64-bit file.
                        extensionLibrary.Files.Add(new ExtensionLibraryFile(fileName, bitness, status));
                    }
                }
            }
            foreach (var extensionLibrary in libraries)
            {
                // Each flag is OR-accumulated, so one library is enough to set it. Example:
                // library A with only a correct 32-bit file and library B with both set Any32Bit,
                // Any64Bit and Any32BitOnly, but not Any64BitOnly.
                result.AnyLibraries |= extensionLibrary.Files.Any();
                var isCorrect32 = extensionLibrary.Files.Any(t => t.Bitness == Bitness.Bit32 && t.IsCorrect);
                var isCorrect64 = extensionLibrary.Files.Any(t => t.Bitness == Bitness.Bit64 && t.IsCorrect);
                result.Any32Bit |= isCorrect32;
                result.Any64Bit |= isCorrect64;
                result.Any32BitOnly |= isCorrect32 && !isCorrect64;
                result.Any64BitOnly |= !isCorrect32 & isCorrect64;
            }
            result.ExtensionLibraries.SetRange(libraries);
            return result;
        }

        private bool ContainsRealVirtualityExtension(PeInfo dllFilePeData)
        {
            if (dllFilePeData == null) return false;
            // A 32-bit DLL qualifies when it exports the stdcall-decorated _RVExtension@12 or
            // _RVExtensionArgs@20, and a 64-bit DLL when it exports plain RVExtension or
            // RVExtensionArgs. Names compare case-insensitively, and a null PeInfo counts as no
            // extension.
            if (dllFilePeData.IsPortableExecutable && ((dllFilePeData.Is32Bit && dllFilePeData.FunctionNames.Contains("_RVExtension@12", StringComparer.InvariantCultureIgnoreCase)) || (dllFilePeData.Is32Bit && dllFilePeData.FunctionNames.Contains("_RVExtensionArgs@20", StringComparer.InvariantCultureIgnoreCase)) || (dllFilePeData.Is64Bit && dllFilePeData.FunctionNames.Contains("RVExtension", StringComparer.InvariantCultureIgnoreCase)) || (dllFilePeData.Is64Bit && dllFilePeData.FunctionNames.Contains("RVExtensionArgs", StringComparer.InvariantCultureIgnoreCase)))) return true;
            return false;
        }

        /// <summary>
        /// Any value other than Bit32 or Bit64 throws; Check passes only these two.
        /// </summary>
        private string GetSuffix(Bitness bitness)
        {
            switch (bitness)
            {
                case Bitness.Bit32:
                    return "";
                case Bitness.Bit64:
                    return "_x64";
                default:
                    throw new ArgumentOutOfRangeException("bitness", bitness, null);
            }
        }

        private string GetInvariantName(FileInfo fileInfo)
        {
            return Path.GetFileNameWithoutExtension(fileInfo.FullName).GetNormalizedFilename(new[] { "_x64" });
        }
    }
}
