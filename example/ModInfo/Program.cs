/*
 * Command-line tool that reports on one mod folder, with an optional keys folder as the second
 * argument. Main checks the arguments and returns 1 when the mod folder argument is missing or the
 * folder does not exist. Otherwise it prints the full and short hashes and the protocol and
 * timestamp from meta.cpp, then hands off to PrintSignatures and PrintExtensionLibraries and
 * returns 0. The helpers only write to the console. A key registry is built only when a keys
 * folder is given and an Addons subfolder exists.
 */
using System;
using System.IO;
using System.Linq;
using Utils.GameData;
using Utils.IO.PortableExecutable;

namespace ModInfo
{
    /// <summary>
    /// Prints what the library finds in a mod folder: hashes, meta.cpp, signatures and extension
    /// libraries. Usage: ModInfo.exe &lt;mod folder&gt; [keys folder]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: ModInfo.exe <mod folder> [keys folder]");
                return 1;
            }
            var modFolder = args[0];
            if (!Directory.Exists(modFolder))
            {
                Console.WriteLine("Mod folder {0} not found.", modFolder);
                return 1;
            }

            // The default calculator returns both hashes from one call, and ToHex prints each of
            // them as lowercase hex.
            var hashes = ModHashCalculatorFactory.CreateDefault().CalculateHash(modFolder);
            Console.WriteLine("Full hash:  {0}", ToHex(hashes.FullHash));
            Console.WriteLine("Short hash: {0}", ToHex(hashes.ShortHash));

            var metaCppPath = Path.Combine(modFolder, "meta.cpp");
            if (File.Exists(metaCppPath))
            {
                var meta = new MetaCppReader().Load(metaCppPath);
                Console.WriteLine("meta.cpp:   protocol {0}, timestamp {1}", meta.Protocol, meta.Timestamp);
            }
            else
            {
                Console.WriteLine("meta.cpp:   none");
            }

            // A missing second argument passes null, which makes PrintSignatures skip loading keys
            // and leave off the present/missing suffix.
            PrintSignatures(modFolder, args.Length > 1 ? args[1] : null);
            PrintExtensionLibraries(modFolder);
            return 0;
        }

        private static void PrintSignatures(string modFolder, string keysFolder)
        {
            // Without an Addons subfolder neither the signature check nor the key loading runs.
            if (!Directory.Exists(Path.Combine(modFolder, "Addons")))
            {
                Console.WriteLine("Addons:     none");
                return;
            }
            KeyRegistry keys = null;
            if (keysFolder != null)
            {
                keys = new KeyRegistry();
                new KeyRegistryLoader(keysFolder).Fill(keys);
            }
            var result = new SignatureChecker().Check(modFolder);
            Console.WriteLine("Addons:     {0} archives, {1} distinct signatures", result.PboFiles.Count, result.Signatures.Count);
            foreach (var pbo in result.PboFiles)
            {
                Console.WriteLine("  {0}", Path.GetFileName(pbo.Path));
                foreach (var signatureFile in pbo.SignatureFiles)
                {
                    var line = "    " + Path.GetFileName(signatureFile.Path);
                    // A signature file that could not be read has no key name to show, so it gets
                    // only "not readable".
                    if (!signatureFile.IsValid)
                        line += ": not readable";
                    else
                    {
                        line += ": key " + signatureFile.Signature.KeyName;
                        // A key counts as present when the registry holds any key with the
                        // signature's key name.
                        if (keys != null)
                            line += keys.GetAllKeysByName(signatureFile.Signature.KeyName).Any() ? ", key present" : ", key missing";
                    }
                    Console.WriteLine(line);
                }
            }
        }

        private static void PrintExtensionLibraries(string modFolder)
        {
            var result = new ExtensionLibrariesChecker().Check(modFolder);
            Console.WriteLine("Extensions: {0} libraries, {1} other DLLs", result.ExtensionLibraries.Count, result.OtherLibraries.Count);
            foreach (var library in result.ExtensionLibraries)
            {
                // The 32-bit and 64-bit files of a library are reported separately, and a bitness
                // with no file shows as "missing".
                Console.WriteLine("  {0}: 32-bit {1}, 64-bit {2}", library.InvariantName, State(library, Bitness.Bit32), State(library, Bitness.Bit64));
            }
            foreach (var file in result.OtherLibraries)
            {
                Console.WriteLine("  {0}: {1}", Path.GetFileName(file.FullName), file.Status);
            }
        }

        private static string State(ExtensionLibrary library, Bitness bitness)
        {
            // If several files share a bitness, only the status of the first one is shown.
            var file = library.Files.FirstOrDefault(f => f.Bitness == bitness);
            return file == null ? "missing" : file.Status.ToString();
        }

        private static string ToHex(byte[] bytes)
        {
            // Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff" and an
            // empty array gives an empty string.
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }
    }
}
