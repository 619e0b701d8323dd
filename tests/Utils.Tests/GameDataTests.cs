/*
 * Checks the game-data readers and caches against files the tests build themselves: mod hashes
 * over archives, pairing of archives with signature files, key loading, extension-library bitness,
 * PE export parsing, the archive and signature caches, meta.cpp parsing and workshop tags. The
 * private helpers write archives, signature files and key files in the byte layouts these readers
 * expect. They also recompute the expected hashes on their own, so each assert compares the code
 * under test with an independent result. Disk work happens inside a TempDirectory that each test's
 * using block disposes at its end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Utils.GameData;
using Utils.GameData.Steam;
using Utils.IO.PortableExecutable;
using Xunit;

namespace Utils.Tests
{
    public class GameDataTests
    {
        /// <summary>
        /// Used throughout for hashes, keys and signatures whose every byte is the same; for
        /// example, Bytes(20, 0xEE) is a 20-byte hash of 0xEE.
        /// </summary>
        private static byte[] Bytes(int length, byte value)
        {
            return Enumerable.Repeat(value, length).ToArray();
        }

        /// <summary>
        /// An archive whose last 20 bytes, the hash that the mod hash reads, are all hashByte.
        /// </summary>
        private static byte[] Archive(byte hashByte)
        {
            // The 12-byte ASCII body plus 20 hash bytes gives 32 bytes, the length the cache tests
            // pass and assert.
            return Encoding.ASCII.GetBytes("archive body").Concat(Bytes(20, hashByte)).ToArray();
        }

        /// <summary>
        /// Lowercase, two digits per byte, so { 0x0E, 0xA0 } gives "0ea0"; the expected hashes
        /// depend on this exact text.
        /// </summary>
        private static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// Sorts the archive hashes by their hex text, joins the hex strings and takes SHA-1 over
        /// the ASCII result. With hashes of 0xEE, 0x11 and 0x77 the 120-character input is forty
        /// "1", then forty "7", then forty "e".
        /// </summary>
        private static byte[] ExpectedFullHash(params byte[][] archiveHashes)
        {
            // Ordinal comparison orders by character codes alone, so the order does not shift with
            // the current culture.
            var sorted = archiveHashes.OrderBy(Hex, StringComparer.Ordinal);
            using (var sha1 = SHA1.Create())
                return sha1.ComputeHash(Encoding.ASCII.GetBytes(string.Concat(sorted.Select(Hex))));
        }

        /// <summary>
        /// Turns the full hash into its 40-character hex text and puts one length byte (40) in
        /// front. The 41 bytes then run through a multiply-and-add hash, and BitConverter gives the
        /// 32-bit result as four bytes in the machine's byte order.
        /// </summary>
        private static byte[] ExpectedShortHash(byte[] fullHash)
        {
            var text = Encoding.ASCII.GetBytes(Hex(fullHash));
            var input = new[] { (byte)text.Length }.Concat(text);
            // a is the multiplier; it starts at 63689 and is itself multiplied by 378551 after
            // each byte.
            uint a = 63689, hash = 0;
            foreach (var b in input)
            {
                // unchecked keeps both products wrapping modulo 2^32 instead of throwing if the
                // build checks arithmetic overflow.
                unchecked { hash = hash * a + b; a *= 378551; }
            }
            return BitConverter.GetBytes(hash);
        }

        [Fact]
        public void ModHashIsShaOverSortedArchiveHashesAndRsOverItsText()
        {
            using (var mod = new TempDirectory())
            {
                // Listed a, z; sorted by hash z comes first. The .ebo in dta counts as well.
                mod.Write("addons/a.pbo", Archive(0xEE));
                mod.Write("addons/z.pbo", Archive(0x11));
                mod.Write("dta/core.ebo", Archive(0x77));
                // A .txt in addons must be left out: the expected hash covers only the three
                // archives.
                mod.Write("addons/readme.txt", Archive(0x55));

                // No registry is given, so each archive's hash has to come from its file.
                var hashes = ModHashCalculatorFactory.CreateDefault().CalculateHash(mod.Path);

                // Listed in file order; ExpectedFullHash does the sorting itself.
                var expected = ExpectedFullHash(Bytes(20, 0xEE), Bytes(20, 0x11), Bytes(20, 0x77));
                Assert.Equal(expected, hashes.FullHash);
                Assert.Equal(ExpectedShortHash(expected), hashes.ShortHash);
            }
        }

        [Fact]
        public void ModHashTakesACurrentRegistryEntryInsteadOfTheFileBytes()
        {
            using (var mod = new TempDirectory())
            {
                var path = mod.Write("addons/a.pbo", Archive(0xEE));
                var registry = new PboRegistry();
                // The entry's write time and 32-byte length match the file exactly. That is what
                // lets the calculator take 0x42 from the registry instead of the 0xEE stored in
                // the file.
                registry.Add(new PboMetaData(path, Bytes(20, 0x42), File.GetLastWriteTimeUtc(path), 32));

                var hashes = ModHashCalculatorFactory.CreateDefault(registry).CalculateHash(mod.Path);

                Assert.Equal(ExpectedFullHash(Bytes(20, 0x42)), hashes.FullHash);
            }
        }

        [Fact]
        public void ModHashRefusesABlankPathAndAMissingFolder()
        {
            var calculator = ModHashCalculatorFactory.CreateDefault();
            // A whitespace-only path counts as blank.
            Assert.Throws<ArgumentException>(() => calculator.CalculateHash(" "));
            // A fresh GUID under the temp folder names a folder that does not exist.
            Assert.Throws<DirectoryNotFoundException>(() => calculator.CalculateHash(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())));
        }

        /// <summary>
        /// Layout: ASCII key name, one zero byte, key length as uint32, key bytes, signature length
        /// as uint32, signature bytes; BinaryWriter writes the lengths little-endian. Key "a" with
        /// 8 key bytes and 3 signature bytes makes 1+1+4+8+4+3 = 21 bytes.
        /// </summary>
        private static byte[] SignatureFile(string keyName, byte[] key, byte[] signature)
        {
            var stream = new MemoryStream();
            // Disposing the writer closes the MemoryStream, but ToArray still returns its bytes
            // afterwards.
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes(keyName));
                writer.Write((byte)0);
                writer.Write((uint)key.Length);
                writer.Write(key);
                writer.Write((uint)signature.Length);
                writer.Write(signature);
            }
            return stream.ToArray();
        }

        [Fact]
        public void SignatureCheckPairsArchivesWithTheirSignatures()
        {
            using (var mod = new TempDirectory())
            {
                var signature = SignatureFile("a", Bytes(8, 6), new byte[] { 1, 2, 3 });
                var x = mod.Write("Addons/x.pbo", Archive(1));
                mod.Write("Addons/x.pbo.a.bisign", signature);
                // This text has no zero byte ending a key name, so this file must come out invalid
                // while x.pbo still counts two signature files.
                var broken = mod.Write("Addons/x.pbo.b.bisign", "garbage");
                var y = mod.Write("Addons/y.pbo", Archive(2));
                mod.Write("Addons/y.pbo.a.bisign", signature);

                var result = new SignatureChecker().Check(mod.Path);

                Assert.Equal(2, result.PboFiles.Count);
                Assert.Equal(2, result.PboFiles[x].SignatureFiles.Count);
                Assert.False(result.PboFiles[x].SignatureFiles[broken].IsValid);
                // Identical signature content read from two files is kept once and shared by
                // reference between both archives.
                var stored = Assert.Single(result.Signatures);
                Assert.Same(stored, result.PboFiles[x].Signatures.Single());
                Assert.Same(stored, result.PboFiles[y].Signatures.Single());
                Assert.Equal("a", stored.KeyName);
                // The stored signature bytes come back reversed as Signature2.
                Assert.Equal(new byte[] { 3, 2, 1 }, stored.Signature2);
                // Holds only if each of the three files is judged valid exactly when it is not the
                // broken one.
                Assert.Equal(3, result.SignatureFiles.Count(s => s.IsValid == (s.Path != broken)));
            }
        }

        [Fact]
        public void SignatureCheckOfAFolderWithoutAddonsThrows()
        {
            using (var mod = new TempDirectory())
            {
                // An empty mod folder has no Addons subfolder to search.
                Assert.Throws<DirectoryNotFoundException>(() => new SignatureChecker().Check(mod.Path));
            }
        }

        /// <summary>
        /// Same header as SignatureFile without the signature part, but here the length comes from
        /// BitConverter in the machine's byte order.
        /// </summary>
        private static byte[] KeyFile(string keyName, byte[] key)
        {
            return Encoding.ASCII.GetBytes(keyName + "\0").Concat(BitConverter.GetBytes((uint)key.Length)).Concat(key).ToArray();
        }

        [Fact]
        public void KeysLoadFromAFolderAndAreFoundRemovedAndReset()
        {
            using (var keys = new TempDirectory())
            {
                keys.Write("one.bikey", KeyFile("one", Bytes(4, 1)));
                keys.Write("two.bikey", KeyFile("two", Bytes(4, 2)));
                keys.Write("note.txt", "not a key");
                var registry = new KeyRegistry();

                new KeyRegistryLoader(keys.Path).Fill(registry);
                // Registering a key equal in name and bytes to a loaded one must not add a third
                // entry, and note.txt must not have added one either.
                registry.RegisterKey(new BiKey("one", Bytes(4, 1)));

                Assert.Equal(2, registry.GetAllKeys().Count());
                var one = Assert.Single(registry.GetAllKeysByName("one"));
                Assert.Equal(Bytes(4, 1), one.PublicKey);
                Assert.True(registry.UnregisterKey(one));
                Assert.Empty(registry.GetAllKeysByName("one"));
                registry.Reset();
                Assert.Empty(registry.GetAllKeys());
            }
        }

        [Fact]
        public void KeyLongerThanTheLimitThrows()
        {
            // The length header claims 0x8000 (32768) key bytes and none follow.
            var data = Encoding.ASCII.GetBytes("big\0").Concat(BitConverter.GetBytes(0x8000u)).ToArray();
            Assert.Throws<InvalidOperationException>(() => BiKey.FromStream(new MemoryStream(data)));
        }

        private static string DataFile(string name)
        {
            // Fixtures are read from a Data folder under the test run's base directory, so they
            // have to be copied to the output.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", name);
        }

        [Fact]
        public void ExtensionLibrariesAreGroupedAndJudgedByBitness()
        {
            using (var mod = new TempDirectory())
            {
                // foo.dll (32-bit) and foo_x64.dll (64-bit) form one library "foo" that has both
                // bitnesses.
                File.Copy(DataFile("ext32.dll"), Path.Combine(mod.Path, "foo.dll"));
                File.Copy(DataFile("ext64.dll"), Path.Combine(mod.Path, "foo_x64.dll"));
                // bar.dll holds a 64-bit image under a name without the _x64 suffix, which the
                // test expects to be judged WrongBitness.
                File.Copy(DataFile("ext64.dll"), Path.Combine(mod.Path, "bar.dll"));
                File.Copy(DataFile("other32.dll"), Path.Combine(mod.Path, "other.dll"));
                // Text under a .dll name must be reported as NoPortableExecutable rather than
                // throwing.
                mod.Write("baz.dll", "not a library");

                var result = new ExtensionLibrariesChecker().Check(mod.Path);

                var foo = result.ExtensionLibraries["foo"];
                Assert.True(foo.IsCorrect && foo.Has32Bit && foo.Has64Bit);
                Assert.Equal(ElfStatus.WrongBitness, result.ExtensionLibraries["bar"].Files.Single().Status);
                Assert.True(result.Any32Bit && result.Any64Bit && result.AnyLibraries);
                var others = result.OtherLibraries.ToDictionary(f => Path.GetFileName(f.FullName), f => f.Status);
                Assert.Equal(ElfStatus.Ok, others["other.dll"]);
                Assert.Equal(ElfStatus.NoPortableExecutable, others["baz.dll"]);
            }
        }

        [Fact]
        public void PortableExecutableParserReadsBitnessAndExports()
        {
            var pe32 = PortableExecutableParser.Parse(DataFile("ext32.dll"));
            var pe64 = PortableExecutableParser.Parse(DataFile("ext64.dll"));
            // A C source file must parse without throwing and report that it is no portable
            // executable.
            var text = PortableExecutableParser.Parse(DataFile("extension.c"));

            Assert.True(pe32.Is32Bit);
            // Export names are compared as an ordered array, so their order is part of the result.
            Assert.Equal(new[] { "RVExtension@12", "_RVExtension@12" }, pe32.FunctionNames);
            Assert.True(pe64.Is64Bit);
            Assert.Equal(new[] { "RVExtension" }, pe64.FunctionNames);
            Assert.False(text.IsPortableExecutable);
        }

        [Fact]
        public void ArchiveCacheKeepsEntriesWhileTheFileIsUnchangedAndAcrossSaveAndLoad()
        {
            using (var dir = new TempDirectory())
            {
                var path = dir.Write("a.pbo", Archive(1));
                // Stamp captures the path, the 32-byte length and the UTC write time that the
                // cache compares against; Get accepts a path string here and a FileInfo after
                // loading.
                var stamp = Stamp.FromFile(path);
                Assert.Equal(path, stamp.FileName);
                Assert.Equal(32, stamp.Length);
                Assert.Equal(File.GetLastWriteTimeUtc(path), stamp.LastWriteTimeUtc);

                var registry = new PboRegistry();
                registry.Add(new PboMetaData(path, Bytes(20, 9), stamp.LastWriteTimeUtc, stamp.Length));
                Assert.Equal(Bytes(20, 9), registry.Get(path).Hash);

                var saved = new MemoryStream();
                registry.Save(saved);
                saved.Position = 0;
                var loaded = new PboRegistry();
                loaded.Load(saved);
                Assert.Equal(Bytes(20, 9), loaded.Get(new FileInfo(path)).Hash);

                // Moving the write time one minute later makes the stamp stale, so Get returns
                // null instead of the cached hash.
                File.SetLastWriteTimeUtc(path, stamp.LastWriteTimeUtc.AddMinutes(1));
                Assert.Null(loaded.Get(path));
            }
        }

        [Fact]
        public void SignatureCacheKeepsEntriesWhileTheFileIsUnchangedAndAcrossSaveAndLoad()
        {
            using (var dir = new TempDirectory())
            {
                var path = dir.Write("a.pbo.a.bisign", "signature");
                var stamp = Stamp.FromFile(path);
                var registry = new BisignRegistry();
                registry.Add(new BisignMetadata(path, stamp.LastWriteTimeUtc, stamp.Length, "a", Bytes(4, 1), Bytes(4, 2)));

                var saved = new MemoryStream();
                registry.Save(saved);
                saved.Position = 0;
                var loaded = new BisignRegistry();
                loaded.Load(saved);
                var entry = loaded.Get(path);
                Assert.Equal("a", entry.KeyName);
                Assert.Equal(Bytes(4, 2), entry.SignatureData);

                // Readers never see the entry missing while another thread loads.
                for (var i = 0; i < 2000; i++)
                    registry.Add(new BisignMetadata(path + i, stamp.LastWriteTimeUtc, stamp.Length, "a", null, null));
                // Adding again under the same path replaces the "a" entry, so the last load must
                // yield "b". The 2000 extra entries make each Load long enough for reads to
                // overlap it.
                registry.Add(new BisignMetadata(path, stamp.LastWriteTimeUtc, stamp.Length, "b", null, null));
                saved = new MemoryStream();
                registry.Save(saved);
                // Only this task moves the stream position, rewinding it before each of the 20
                // loads.
                var loading = Task.Run(() => { for (var i = 0; i < 20; i++) { saved.Position = 0; loaded.Load(saved); } });
                // The test thread reads without pause until the loads finish; a single null read
                // fails the test.
                while (!loading.IsCompleted)
                    Assert.NotNull(loaded.Get(path));
                loading.Wait();
                Assert.Equal("b", loaded.Get(path).KeyName);

                // Moving the write time back also makes the entry stale, and both the loaded and
                // the original registry must drop it.
                File.SetLastWriteTimeUtc(path, stamp.LastWriteTimeUtc.AddMinutes(-1));
                Assert.Null(loaded.Get(path));
                Assert.Null(registry.Get(path));
            }
        }

        [Fact]
        public void MetaCppGivesProtocolAndTimestamp()
        {
            using (var dir = new TempDirectory())
            {
                const string content = "protocol = 1;\ntimestamp = 5249880800000000;";
                var fromText = new MetaCppReader().Parse(content);
                // The file copy uses CRLF line endings. Its result must equal the one parsed from
                // LF text, which needs the result to compare by value.
                var fromFile = new MetaCppReader().Load(dir.Write("meta.cpp", content.Replace("\n", "\r\n")));

                Assert.Equal(1, fromText.Protocol);
                Assert.Equal(5249880800000000UL, fromText.Timestamp);
                Assert.Equal(fromText, fromFile);
                // Without a timestamp line, parsing throws ArgumentNullException.
                Assert.Throws<ArgumentNullException>(() => new MetaCppReader().Parse("protocol = 1;"));
            }
        }

        [Fact]
        public void WorkshopTagsRoundTripContentAndWriteOnlyGivenInfo()
        {
            var container = new KeyValueTagContainer
            {
                Contains32BitLibs = true,
                Contains64BitLibs = true,
                ShortHash = 0xDEADBEEF,
                FullHash = Bytes(20, 7),
                DisplayName = "Mod",
                Size = 1234,
                Version = "1.2",
                SiteUrl = "http://127.0.0.1/mod",
                RedditUrl = " "
            };
            container.Signatures.Add("a");
            container.Signatures.Add("b");

            var loaded = new KeyValueTagContainer();
            // SaveContentInfo yields key-value tags; ToList runs it to the end before Load reads
            // them.
            loaded.Load(container.SaveContentInfo().ToList());

            Assert.True(loaded.Contains32BitLibs && loaded.Contains64BitLibs);
            // Signatures are sorted before comparing, so their order after loading is not fixed.
            Assert.Equal(new[] { "a", "b" }, loaded.Signatures.OrderBy(s => s));
            Assert.Equal(0xDEADBEEF, loaded.ShortHash);
            Assert.Equal(Bytes(20, 7), loaded.FullHash);
            Assert.Equal("Mod", loaded.DisplayName);
            Assert.Equal(1234, loaded.Size);

            var noLibraries = new KeyValueTagContainer().SaveContentInfo();
            // With no library flags set, the platform tag is written as "-".
            Assert.Contains(new KeyValuePair<string, string>("bis_platform", "-"), noLibraries);

            // SaveInfo yields only the version and website tags. RedditUrl holds just a space and
            // is skipped, and content fields such as the hashes belong to SaveContentInfo instead.
            // Ordering by key keeps the comparison independent of output order.
            Assert.Equal(
                new[] { new KeyValuePair<string, string>("bis_version", "1.2"), new KeyValuePair<string, string>("bis_website", "http://127.0.0.1/mod") },
                container.SaveInfo().OrderBy(t => t.Key));
        }
    }
}
