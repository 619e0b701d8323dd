/*
 * Computes two fingerprints for a mod folder. The full hash is SHA-1 over the lowercase hex text
 * of every per-file hash found for .pbo and .ebo files in the dta, addons and bin subfolders.
 * Those hashes are sorted byte-wise first, so directory listing order does not change the result.
 * Each per-file hash comes from the registry when one was supplied and it has a current entry,
 * otherwise from the file's last 20 bytes. The short hash feeds the full hash's hex text, prefixed
 * with its length byte, into RsHashAlgorithm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Utils.Collections;
using Utils.Security.Cryptography;

namespace Utils.GameData
{
    internal class ModHashCalculator : IModHashCalculator
    {
        public ModHashCalculator()
        {
            _pboRegistry = null;
        }

        public ModHashCalculator(PboRegistry pboRegistry)
        {
            _pboRegistry = pboRegistry;
        }

        public ModHashes CalculateHash(string modDirPath)
        {
            if (string.IsNullOrWhiteSpace(modDirPath)) throw new ArgumentException("Argument is null or whitespace", "modDirPath");
            if (!Directory.Exists(modDirPath)) throw new DirectoryNotFoundException(string.Format("Directory {0} was not found.", modDirPath));
            var calcHash = GetFullHashForModFolder(modDirPath);
            var shortHash = GetShortHashFromFullHash(calcHash);
            return new ModHashes(calcHash, shortHash);
        }

        private static byte[] GetShortHashFromFullHash(byte[] fullHash)
        {
            using (var shortHashStream = GetShortHashStream(fullHash))
                using (var hash1 = new RsHashAlgorithm())
                    return hash1.ComputeHash(shortHashStream);
        }

        private byte[] GetFullHashForModFolder(string modDirPath)
        {
            using (var dataHashStream = GetFullHashStream(modDirPath))
                using (var checksumProvider = new SHA1Managed())
                    return checksumProvider.ComputeHash(dataHashStream);
        }

        private Stream GetFullHashStream(string modDirPath)
        {
            var hashesForGameFiles = GetHashesForGameFiles(modDirPath);
            var dataMemoryStream = new MemoryStream();
            // A folder with no matching files produces an empty stream, so the full hash is SHA-1
            // of no data.
            foreach (var fileHash in hashesForGameFiles.OrderBy(t => t, ByteArrayComparer))
            {
                var r = Reencode(fileHash);
                dataMemoryStream.Write(r, 0, r.Length);
            }
            // Rewound so ComputeHash reads from the start.
            dataMemoryStream.Position = 0;
            return dataMemoryStream;
        }

        private IEnumerable<byte[]> GetHashesForGameFiles(string modDirPath)
        {
            // Subfolders that don't exist are skipped rather than reported.
            return
                HashishedDirs.Select(dirName => Path.Combine(modDirPath, dirName))
                    .Where(dir => Directory.Exists(dir))
                    .SelectMany(dir => GetGameDataFiles(dir), (dir, pboEboFile) => GetFileHash(pboEboFile));
        }

        private static Stream GetShortHashStream(byte[] fullHash)
        {
            var shortHashStream = new MemoryStream();
            var r = Reencode(fullHash);
            // For a 20-byte SHA-1 full hash the length byte is 40, because hex encoding doubles
            // the length.
            shortHashStream.WriteByte((byte) r.Length);
            shortHashStream.Write(r, 0, r.Length);
            shortHashStream.Seek(0, SeekOrigin.Begin);
            return shortHashStream;
        }

        private static byte[] Reencode(byte[] hash)
        {
            // Each byte becomes two hex digit characters, high nibble first: 0xAB gives 'a' then
            // 'b'.
            var result = new byte[hash.Length*2];
            for (int i = 0; i < hash.Length; i++)
            {
                result[2*i] = Rebyte(hash[i] >> 4);
                result[2*i + 1] = Rebyte(hash[i] & 0x0F);
            }
            return result;
        }

        private static byte Rebyte(int hi)
        {
            // Digits 0-9 map to '0'-'9' (48 + n), and 10-15 map to 'a'-'f' (87 + 10 = 97 = 'a').
            return (byte) ((hi < 10 ? 48 : 87) + hi);
        }

        private static IEnumerable<string> GetGameDataFiles(string dir)
        {
            return Directory.GetFiles(dir, "*.pbo").Concat(Directory.GetFiles(dir, "*.ebo"));
        }

        static readonly string[] HashishedDirs = { "dta", "addons", "bin" };

        private byte[] GetFileHash(string path)
        {
            // PboRegistry.Get returns an entry only while the file's write time still matches, so
            // changed files fall through to reading the file.
            var metaData = _pboRegistry?.Get(path);
            if (metaData != null)
            {
                return metaData.Hash;
            }
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Without a cached entry, the trailing 20 bytes, the size of a SHA-1 digest, are
                // read as the file's hash.
                var sha1Hash = new byte[20];
                stream.Seek(-20, SeekOrigin.End);
                stream.Read(sha1Hash, 0, 20);
                return sha1Hash;
            }
        }

        private readonly PboRegistry _pboRegistry;
        private static readonly ArrayComparer<byte> ByteArrayComparer = new ArrayComparer<byte>();
    }

    /// <summary>
    /// Passing a registry lets file hashes come from its cache instead of from each file.
    /// </summary>
    public static class ModHashCalculatorFactory
    {
        public static IModHashCalculator CreateDefault()
        {
            return new ModHashCalculator();
        }

        public static IModHashCalculator CreateDefault(PboRegistry pboRegistry)
        {
            return new ModHashCalculator(pboRegistry);
        }
    }

    public struct ModHashes
    {
        public ModHashes(byte[] fullHash, byte[] shortHash)
            : this()
        {
            FullHash = fullHash;
            ShortHash = shortHash;
        }

        public byte[] FullHash { get; set; }
        public byte[] ShortHash { get; set; }

        public override string ToString()
        {
            // Hashes print as dash-joined decimal byte values, or as 'none' when null.
            return string.Format("Full: '{0}', Short: '{1}'",
                FullHash == null ? "none" : string.Join("-", FullHash),
                ShortHash == null ? "none" : string.Join("-", ShortHash));
        }
    }
}
