/*
 * Tests the file-system layer: directory synchronization between two trees, the async directory
 * copy with progress reports and locking, and path comparison and normalization. It also covers
 * the smart file and directory wrappers and the JSON and XML serialization helpers. Tree flattens
 * a folder into sorted "relative/path=content" strings, so whole trees, contents included, can be
 * compared with one equality assert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Utils.GameData;
using Utils.IO;
using Xunit;

namespace Utils.Tests
{
    public class IOTests
    {
        /// <summary>
        /// root.Length + 1 also skips the separator after the root, so root must not end with one.
        /// Backslashes become slashes and ordinal sorting fixes the order, giving for example
        /// "sub/b.txt=b" on any platform.
        /// </summary>
        private static string[] Tree(string root)
        {
            return Directory.GetFiles(root, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(root.Length + 1).Replace('\\', '/') + "=" + File.ReadAllText(f))
                .OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void SynchronizationMakesTheRightTreeMatchTheLeft()
        {
            using (var left = new TempDirectory())
            using (var right = new TempDirectory())
            {
                left.Write("a.txt", "new a");
                left.Write("same.txt", "same");
                left.Write("sub/b.txt", "b");
                left.Write("sub/deep/c.txt", "c");
                right.Write("a.txt", "old");
                var same = right.Write("same.txt", "same");
                // same.txt has equal content but a write time an hour later on the right, and the
                // expected action for it is still None.
                File.SetLastWriteTimeUtc(same, DateTime.UtcNow.AddHours(1));
                right.Write("extra.txt", "extra");
                // extraDir exists only on the right, so both the folder and its file are to be
                // deleted.
                right.Write("extraDir/x.txt", "x");

                var sync = new DirectorySynchronization(FileSystemServiceContainer.FromDefault(), left.Path, right.Path);
                sync.DetectChanges();

                // Folders are keyed by relative path with slashes, and the root is ".".
                var folders = sync.DirectoryTuples.ToDictionary(t => t.RelativePath.Replace('\\', '/'));
                var rootFiles = folders["."].Tuples.ToDictionary(t => t.RelativePath, t => t.SyncAction);
                Assert.Equal(SyncAction.Transfer, rootFiles["a.txt"]);
                Assert.Equal(SyncAction.None, rootFiles["same.txt"]);
                Assert.Equal(SyncAction.Delete, rootFiles["extra.txt"]);
                // sub is missing on the right, so the whole folder is to be transferred.
                Assert.Equal(SyncAction.Transfer, folders["sub"].Action);
                Assert.Equal(SyncAction.Transfer, folders["sub/deep"].Tuples.Single().SyncAction);
                Assert.Equal(SyncAction.Delete, folders["extraDir"].Action);
                Assert.Equal(SyncAction.Delete, folders["extraDir"].Tuples.Single().SyncAction);
                Assert.True(sync.NeedsSynchronization);

                sync.Synchronize();

                // Afterwards the right tree holds the same paths and contents as the left, and the
                // second DetectChanges finds nothing left to do.
                Assert.Equal(Tree(left.Path), Tree(right.Path));
                Assert.False(Directory.Exists(Path.Combine(right.Path, "extraDir")));
                sync.DetectChanges();
                Assert.False(sync.NeedsSynchronization);
            }
        }

        /// <summary>
        /// Records every report and runs OnReport, which the copy test uses to act on the operation
        /// while it is running.
        /// </summary>
        private class RecordingProgress : IProgress<FileProgressData>
        {
            public readonly List<FileProgressData> Reports = new List<FileProgressData>();
            public Action OnReport = () => { };

            public void Report(FileProgressData value)
            {
                Reports.Add(value);
                OnReport();
            }
        }

        [Fact]
        public async Task CopyDirectoryCopiesATreeAndReportsProgress()
        {
            using (var source = new TempDirectory())
            using (var target = new TempDirectory())
            {
                source.Write("a.txt", "a");
                // The test later looks for a report on this file with all 200000 bytes processed
                // at 100 percent.
                source.Write("sub/deep/c.bin", new string('c', 200000));
                // A subfolder whose name holds the source path's text again.
                source.Write("sub" + source.Path + "/d.txt", "d");
                // For the trees to match, the copy has to map only the leading source prefix of
                // each path to the destination.
                var destination = Path.Combine(target.Path, "copy");
                var progress = new RecordingProgress();
                // false turns overwriting off; the next test shows that an existing target file
                // then makes the copy throw.
                var operation = new CopyDirectoryOperation(source.Path, destination, false) { Progress = progress };
                Exception lockedChange = null;
                // Changing Overwrite during a report has to throw InvalidOperationException
                // because the operation is locked while running. The ?? keeps the first exception
                // recorded, and later reports only try again while none has been.
                progress.OnReport = () => lockedChange = lockedChange ?? Record.Exception(() => operation.Overwrite = true);

                await operation.ExecuteAsync();

                Assert.Equal(Tree(source.Path), Tree(destination));
                Assert.Contains(progress.Reports, r => r.CurrentSourceFile.EndsWith("c.bin") && r.CurrentFileProcessedLength == 200000 && r.CurrentFileProgress == 100);
                Assert.Equal(100, progress.Reports.Last().Progress);
                Assert.IsType<InvalidOperationException>(lockedChange);
                // Once ExecuteAsync completes, the lock is released.
                Assert.False(operation.IsLocked);
            }
        }

        [Fact]
        public async Task CopyDirectoryRefusesToOverwriteAndAMissingSource()
        {
            using (var source = new TempDirectory())
            using (var target = new TempDirectory())
            {
                source.Write("a.txt", "a");
                source.Write("b.txt", "b");
                target.Write("b.txt", "kept");

                // b.txt already exists in the target, so the copy throws. The target still holds
                // only b.txt with its old content, so a.txt was not copied either.
                await Assert.ThrowsAsync<InvalidOperationException>(() => new CopyDirectoryOperation(source.Path, target.Path, false).ExecuteAsync());
                Assert.Equal(new[] { "b.txt=kept" }, Tree(target.Path));

                var missing = Path.Combine(source.Path, "missing");
                // A missing source throws even with overwriting on.
                await Assert.ThrowsAsync<DirectoryNotFoundException>(() => new CopyDirectoryOperation(missing, target.Path, true).ExecuteAsync());
            }
        }

        [Fact]
        public void PathHelpersNormalizeCompareAndCreateInfos()
        {
            using (var dir = new TempDirectory())
            {
                var file = dir.Write("sub/f.txt", "12345");
                var sub = Path.GetDirectoryName(file);
                var other = Directory.CreateDirectory(Path.Combine(dir.Path, "other"));

                // IsSame ignores a trailing separator and resolves ".." segments.
                Assert.True(new DirectoryInfo(sub).IsSame(new DirectoryInfo(sub + Path.DirectorySeparatorChar)));
                Assert.True(new DirectoryInfo(sub).IsSame(new DirectoryInfo(Path.Combine(other.FullName, "..", "sub"))));
                Assert.False(new DirectoryInfo(sub).IsSame(other));
                Assert.Equal(file, new FileInfo(Path.Combine(other.FullName, "..", "sub", "f.txt")).Normalize().FullName);
                // Normalize may keep the trailing separator on a directory, hence the TrimEnd
                // before comparing.
                Assert.Equal(sub, new DirectoryInfo(sub + Path.DirectorySeparatorChar).Normalize().FullName.TrimEnd(Path.DirectorySeparatorChar));

                Assert.IsType<FileInfo>(FileSystemInfoFactory.Create(file));
                Assert.IsType<DirectoryInfo>(FileSystemInfoFactory.Create(sub));
                // A path that does not exist comes back as a FileInfo.
                Assert.IsType<FileInfo>(FileSystemInfoFactory.Create(Path.Combine(dir.Path, "missing")));
                Assert.True(other.IsEmpty());
                Assert.False(new DirectoryInfo(sub).IsEmpty());
            }
        }

        [Fact]
        public void SmartInfosMeasureEnumerateCreateAndDelete()
        {
            using (var dir = new TempDirectory())
            {
                var file = dir.Write("sub/f.txt", "12345");
                dir.Write("sub/deep/g.txt", "123");
                var container = FileSystemServiceContainer.FromDefault();
                var root = container.GetSmartDirectory(dir.Path);

                // GetLength sums file sizes through all subfolders: 5 + 3 = 8 bytes.
                Assert.Equal(8UL, root.GetLength());
                Assert.Equal(8UL, root.GetLengthAsync().Result);
                Assert.Equal(2, root.EnumerateFiles("*", SearchOption.AllDirectories).Count());
                Assert.Equal(new[] { "sub" }, root.EnumerableDirectories("*", SearchOption.TopDirectoryOnly).Select(d => Path.GetFileName(d.FullName)));
                // Smart directories for the same path compare equal, which this Parent check
                // relies on.
                Assert.Equal(root, container.GetSmartDirectory(Path.Combine(dir.Path, "sub")).Parent);

                var smartFile = container.GetSmartFile(file);
                Assert.True(smartFile.Exists);
                Assert.Equal("f.txt", smartFile.FileName);
                Assert.Equal(5UL, smartFile.GetLength());
                Assert.Equal(File.GetLastWriteTimeUtc(file), smartFile.LastWriteTimeUtc);
                Assert.Equal(File.GetCreationTimeUtc(file), smartFile.CreationTimeUtc);
                Assert.Equal(container.GetSmartDirectory(Path.Combine(dir.Path, "sub")), smartFile.Parent);

                var created = container.GetSmartDirectory(Path.Combine(dir.Path, "new"));
                Assert.False(created.Exists);
                // Exists reflects the change right after Create and after Delete.
                created.Create();
                Assert.True(created.Exists);
                created.Delete();
                Assert.False(created.Exists);
                // Deleting sub recursively removes both files, so the length drops to 0.
                root.EnumerableDirectories("sub", SearchOption.TopDirectoryOnly).Single().Delete(true);
                Assert.Equal(0UL, root.GetLength());
            }
        }

        [Fact]
        public void JsonHelpersRoundTripAndFallBackOnBadFiles()
        {
            using (var dir = new TempDirectory())
            {
                var stamp = new Stamp("a.pbo", new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), 42);
                var fromString = JsonSerializerHelper.DeserializeFromString<Stamp>(JsonSerializerHelper.SerializeToString(stamp));
                Assert.Equal(42, fromString.Length);

                var path = Path.Combine(dir.Path, "stamp.json");
                Assert.True(JsonSerializerHelper.SerializeToFile(path, stamp));
                var fromFile = JsonSerializerHelper.DeserializeFromFile<Stamp>(path);
                Assert.Equal("a.pbo", fromFile.FileName);
                // The write time is compared after ToUniversalTime, so a value read back as local
                // time still matches.
                Assert.Equal(stamp.LastWriteTimeUtc, fromFile.LastWriteTimeUtc.ToUniversalTime());

                var fallback = new Stamp("fallback", DateTime.MinValue, 0);
                // The same fallback instance comes back both for a missing file and for malformed
                // JSON.
                Assert.Same(fallback, JsonSerializerHelper.DeserializeFromFile(Path.Combine(dir.Path, "missing.json"), fallback));
                Assert.Same(fallback, JsonSerializerHelper.DeserializeFromFile(dir.Write("broken.json", "{not json"), fallback));
                // A missing parent folder makes SerializeToFile return false.
                Assert.False(JsonSerializerHelper.SerializeToFile(Path.Combine(dir.Path, "missing", "stamp.json"), stamp));

                // SerializeUtils writes XML, where a List<int> item appears as an int element;
                // null gives an empty string.
                Assert.Contains("<int>7</int>", SerializeUtils.SerializeToString(new List<int> { 7 }));
                Assert.Equal("", SerializeUtils.SerializeToString(null));
            }
        }
    }
}
