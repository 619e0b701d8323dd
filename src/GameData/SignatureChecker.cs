/*
 * Inventories a mod's Addons folder: for each .pbo file it finds the signature files named after
 * it with a .bisign extension and loads each one. Results are grouped three ways: the distinct
 * signatures of the whole folder, every signature file with its validity flag, and each archive
 * with its own files and signatures. A signature file that fails to load is logged and recorded
 * with IsValid false and no signature.
 */
using System;
using System.IO;
using System.Linq;
using log4net;

namespace Utils.GameData
{
    public class SignatureChecker
    {
        private static readonly ILog Logger = LoggerUtils.CreateForCurrentClass();

        public SignatureCheckerResult Check(string modFolderPath)
        {
            var result = new SignatureCheckerResult(modFolderPath);
            var addonsPath = Path.Combine(modFolderPath, "Addons");
            // Directory.GetFiles throws when Addons doesn't exist, so Check expects the folder to
            // be present.
            var pboFilesPath = Directory.GetFiles(addonsPath, "*.pbo");
            foreach (var filePath in pboFilesPath)
            {
                var pboFile = new PboFile(filePath);
                result.PboFiles.Add(pboFile);

                // The pattern matches names such as 'x.pbo.key.bisign', so one archive can have
                // several signature files.
                var signaturesFilesPath = Directory.GetFiles(addonsPath, Path.GetFileName(filePath) + ".*.bisign", SearchOption.TopDirectoryOnly);

                foreach (var signatureFilePath in signaturesFilesPath)
                {
                    BiSignature signatureObject = null;
                    try
                    {
                        signatureObject = BiSignature.FromFile(signatureFilePath);
                        // Signatures equal to one already loaded are kept once in the folder-wide
                        // set.
                        if (!result.Signatures.Contains(signatureObject))
                        {
                            result.Signatures.Add(signatureObject);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);
                    }

                    // Looks up the set's equal instance so every archive shares the first-loaded
                    // object; after a failed load signatureObject is null and nothing matches.
                    var matchingSig = result.Signatures.FirstOrDefault(t => Equals(t, signatureObject));

                    var pboSignatureMatching = new PboSignature(signatureFilePath, matchingSig, matchingSig != null);
                    // The same entry object goes into both the folder-wide and the per-archive
                    // collections.
                    result.SignatureFiles.Add(pboSignatureMatching);
                    pboFile.SignatureFiles.Add(pboSignatureMatching);
                    if (matchingSig != null)
                    {
                        pboFile.Signatures.Add(matchingSig);
                    }
                }
            }
            return result;
        }
    }

    public class SignatureCheckerResult
    {
        public SignatureCheckerResult(string modFolderPath)
        {
            ModFolderPath = modFolderPath;
            Signatures = new System.Collections.Generic.HashSet<BiSignature>();
            // Both keyed collections index by path ignoring case, so adding a second item with the
            // same path throws.
            PboFiles = new PboFileCollection();
            SignatureFiles = new PboSignatureCollection();
        }

        public string ModFolderPath { get; private set; }
        public System.Collections.Generic.ISet<BiSignature> Signatures { get; private set; }
        public PboSignatureCollection SignatureFiles { get; set; }
        public PboFileCollection PboFiles { get; private set; }
    }

    public class PboFileCollection : System.Collections.ObjectModel.KeyedCollection<string, PboFile>
    {
        public PboFileCollection() : base(StringComparer.InvariantCultureIgnoreCase)
        { }

        protected override string GetKeyForItem(PboFile item)
        {
            return item.Path;
        }
    }

    public class PboSignatureCollection : System.Collections.ObjectModel.KeyedCollection<string, PboSignature>
    {
        public PboSignatureCollection() : base(StringComparer.InvariantCultureIgnoreCase)
        { }

        protected override string GetKeyForItem(PboSignature item)
        {
            return item.Path;
        }
    }

    public class PboFile
    {
        public string Path { get; private set; }
        public PboSignatureCollection SignatureFiles { get; private set; }
        public System.Collections.Generic.ISet<BiSignature> Signatures { get; internal set; }

        public PboFile(string path)
        {
            Path = path;
            SignatureFiles = new PboSignatureCollection();
            Signatures = new System.Collections.Generic.HashSet<BiSignature>();
        }
    }

    public class PboSignature
    {
        public PboSignature(string path, BiSignature signature, bool isValid)
        {
            Path = path;
            Signature = signature;
            // Check sets IsValid to true exactly when a loaded signature is attached.
            IsValid = isValid;
        }

        public string Path { get; private set; }
        public BiSignature Signature { get; private set; }
        public bool IsValid { get; private set; }
    }
}
