/*
 * Copies a whole directory tree into a destination as one asynchronous operation that cannot run
 * twice at once. ExecuteAsync uses a lock-protected flag to refuse concurrent runs, and it sets
 * IsLocked for the duration so that Source, Destination and Overwrite throw if changed mid-run.
 * ExecuteCore plans every target directory and file path up front, then checks free space on the
 * destination drive, demands file IO permission on all targets and, when Overwrite is false,
 * rejects existing targets. Only after all checks pass does it create the directories, preallocate
 * every target file and copy the files one by one while reporting byte progress.
 */
using System;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.Threading.Tasks;

namespace Utils.IO
{
    public class CopyDirectoryOperation
    {
        /// <summary>
        /// Guards only _isRunning, so the check-and-set in ExecuteAsync is atomic.
        /// </summary>
        private readonly object _lock = new object();
        private string _destination;
        /// <summary>
        /// Tracks whether a run is in progress; IsLocked is the public view that blocks setter
        /// changes.
        /// </summary>
        private bool _isRunning;
        private bool _overwrite;
        private string _source;

        /// <summary>
        /// Null paths are rejected here. Overwrite goes through its setter, whose lock check passes
        /// because a new instance is not locked.
        /// </summary>
        public CopyDirectoryOperation([NotNull] string source, [NotNull] string destination, bool overwrite)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (destination == null) throw new ArgumentNullException(nameof(destination));

            _source = source;
            _destination = destination;
            Overwrite = overwrite;
        }

        [PublicAPI]
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                // IsLocked is true only while ExecuteAsync runs, so settings can change between
                // runs but not during one.
                if (IsLocked)
                {
                    throw new InvalidOperationException("Operation is locked. Can't change Source");
                }
                _source = value;
            }
        }

        [PublicAPI]
        public string Destination
        {
            get
            {
                return _destination;
            }
            set
            {
                if (IsLocked)
                {
                    throw new InvalidOperationException("Operation is locked. Can't change Source");
                }
                _destination = value;
            }
        }

        [PublicAPI]
        public bool Overwrite
        {
            get
            {
                return _overwrite;
            }
            set
            {
                if (IsLocked)
                {
                    throw new InvalidOperationException("Operation is locked. Can't change Source");
                }
                _overwrite = value;
            }
        }

        [PublicAPI]
        public bool IsLocked { get; private set; }

        /// <summary>
        /// The getter is private, so only this class reads it. It may stay null, in which case no
        /// progress is reported.
        /// </summary>
        [PublicAPI]
        public IProgress<FileProgressData> Progress { private get; set; }

        [PublicAPI]
        public async Task ExecuteAsync()
        {
            // A second concurrent call finds _isRunning already true and throws instead of
            // starting a parallel copy.
            lock (_lock)
            {
                if (_isRunning)
                {
                    throw new InvalidOperationException("Operation is already running.");
                }
                _isRunning = true;
            }
            if (!IsLocked)
            {
                IsLocked = true;
            }

            try
            {
                await ExecuteCore();
            }
            finally
            {
                // The finally block clears both flags even when ExecuteCore throws, so the same
                // instance can be run again after a failure.
                IsLocked = false;
                lock (_lock)
                {
                    _isRunning = false;
                }
            }
        }

        private async Task ExecuteCore()
        {
            if (!Directory.Exists(Source))
            {
                throw new DirectoryNotFoundException("Source directory not found.");
            }

            // Target paths are made by replacing the leading source text with the destination.
            // Example: source C:\a and destination D:\b turn C:\a\x\y into D:\b\x\y.
            var injectedPaths = Directory.GetDirectories(_source, "*", System.IO.SearchOption.AllDirectories).Select(d => _destination + d.Substring(_source.Length)).ToList();
            // The destination root is put first so it is created and permission-checked even when
            // the source has no subdirectories.
            injectedPaths.Insert(0, Destination);

            // Each file is mapped with the same prefix replacement, and its size is captured now;
            // that size drives the space check and the progress totals.
            var copiedItems = Directory.GetFiles(_source, "*.*", System.IO.SearchOption.AllDirectories).Select(f => new CopyListItem(f, _destination + f.Substring(_source.Length), new FileInfo(f).Length)).ToList();
            // Total bytes to copy, e.g. files of 100 and 250 bytes give 350.
            var totalSize = copiedItems.Sum(f => f.Length);

            var freeSpace = FileSystemUtils.GetDriveFreeSpace(Destination);
            // The sum of file lengths is never negative, so the cast to ulong keeps its value.
            if ((ulong)totalSize > freeSpace)
            {
                // A relative destination has no root to name, so the exception reports "unknown
                // drive".
                var driveName = Path.IsPathRooted(Destination) ? Path.GetPathRoot(Destination) : "unknown drive";
                throw new NotEnoughDiskSpaceException(freeSpace, driveName, (ulong)totalSize);
            }

            // Collects all-access permission for every target directory and file so that a single
            // Demand checks them all before anything is written; Demand throws SecurityException
            // if callers lack it.
            var set = new PermissionSet(PermissionState.Unrestricted);
            foreach (var injectedPath in injectedPaths)
            {
                var folderPerm = new FileIOPermission(FileIOPermissionAccess.AllAccess, injectedPath);
                set.AddPermission(folderPerm);
            }
            foreach (var copiedFile in copiedItems)
            {
                var filePerm = new FileIOPermission(FileIOPermissionAccess.AllAccess, copiedFile.NewPath);
                set.AddPermission(filePerm);
            }

            set.Demand();

            // A single existing target aborts the whole operation here, before any directory is
            // created.
            if (!Overwrite)
            {
                var anyExist = copiedItems.Select(t => t.NewPath).Any(File.Exists);
                if (anyExist)
                {
                    throw new InvalidOperationException("Operation can't overwrite file but at least one file already exists in target location.");
                }
            }

            // Directories are created before preallocation because each target file needs its
            // parent directory.
            foreach (var injectedPath in injectedPaths)
            {
                if (!Directory.Exists(injectedPath))
                {
                    Directory.CreateDirectory(injectedPath);
                }
            }

            foreach (var copyListItem in copiedItems)
            {
                // An existing target can only be reached here when Overwrite is true. It is
                // deleted and then preallocated afresh.
                if (File.Exists(copyListItem.NewPath))
                {
                    File.Delete(copyListItem.NewPath);
                }
                // Every target file is preallocated before the first copy starts.
                PreallocateFile(copyListItem);
            }

            // Running total of bytes in completed files. For files of 100 and 250 bytes, the third
            // file's reports start at 350.
            long copiedSize = 0;
            foreach (var currentProcessedFile in copiedItems)
            {
                // Passed to OverwriteFileAsync as the base for its in-file progress reports.
                var currentProgressData = new FileProgressData
                {
                    CurrentSourceFile = currentProcessedFile.OldPath,
                    CurrentDestinationFile = currentProcessedFile.NewPath,
                    BatchTotalLength = totalSize,
                    BatchProcessedLength = copiedSize,
                    CurrentFileProcessedLength = 0,
                    CurrentFileLength = currentProcessedFile.Length
                };

                // Start-of-file report: zero bytes of this file are done, and the batch total
                // counts only earlier files.
                Progress?.Report(new FileProgressData
                {
                    CurrentSourceFile = currentProcessedFile.OldPath,
                    CurrentDestinationFile = currentProcessedFile.NewPath,
                    BatchTotalLength = totalSize,
                    BatchProcessedLength = copiedSize,
                    CurrentFileProcessedLength = 0,
                    CurrentFileLength = currentProcessedFile.Length
                });

                await FileSystemUtils.OverwriteFileAsync(currentProcessedFile.OldPath, currentProcessedFile.NewPath, Progress, currentProgressData);
                copiedSize += currentProcessedFile.Length;

                // End-of-file report: the whole file is done, and copiedSize now includes it.
                Progress?.Report(new FileProgressData
                {
                    CurrentSourceFile = currentProcessedFile.OldPath,
                    CurrentDestinationFile = currentProcessedFile.NewPath,
                    BatchTotalLength = totalSize,
                    BatchProcessedLength = copiedSize,
                    CurrentFileProcessedLength = currentProcessedFile.Length,
                    CurrentFileLength = currentProcessedFile.Length
                });
            }
        }

        /// <summary>
        /// Reads the source length from disk again instead of using the length captured when the
        /// plan was built.
        /// </summary>
        private static void PreallocateFile(CopyListItem copyListItem)
        {
            var length = new FileInfo(copyListItem.OldPath).Length;
            FileSystemUtils.PreallocateFile(copyListItem.NewPath, length);
        }

        /// <summary>
        /// Pairs a source path with its target path and the length read during planning.
        /// </summary>
        private class CopyListItem
        {
            public CopyListItem(string oldPath, string newPath, long length)
            {
                OldPath = oldPath;
                NewPath = newPath;
                Length = length;
            }

            public string OldPath { get; set; }
            public string NewPath { get; set; }
            public long Length { get; set; }
        }
    }
}
