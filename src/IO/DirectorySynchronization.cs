/*
 * Compares a left and a right directory tree and brings the right side in line with the left.
 * DetectChanges must run first: it rebuilds DirectoryTuples with a root tuple, a tuple for each
 * left subdirectory and a tuple for each right subdirectory whose left path is not already listed.
 * Each tuple holds per-file tuples for that directory's direct files, and every directory and file
 * gets a SyncAction. Synchronize then walks the tuples in list order, creating or deleting
 * right-side directories and copying or deleting right-side files. It logs and skips each failure.
 * File system access goes through the injected services container.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Utils.IO;

namespace Utils.IO
{
    public class DirectorySynchronization
    {
        #region Private fields

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger("FileSynchronization");

        /// <summary>
        /// Empty until DetectChanges runs; Synchronize and NeedsSynchronization only read what it
        /// built.
        /// </summary>
        private readonly List<DirectorySynchronizationTuple> _directoryTuples = new List<DirectorySynchronizationTuple>();
        private readonly IFileSystemServicesContainer _fsContainer;

        #endregion

        #region Properties

        [PublicAPI]
        public SmartDirectoryInfo LeftDirectory { get; private set; }

        [PublicAPI]
        public SmartDirectoryInfo RightDirectory { get; private set; }

        public List<DirectorySynchronizationTuple> DirectoryTuples => _directoryTuples;

        /// <summary>
        /// Before DetectChanges the list is empty, so this is false.
        /// </summary>
        public bool NeedsSynchronization
            => _directoryTuples.Any(t => (t.Action != SyncAction.None) || t.Tuples.Any(s => s.SyncAction != SyncAction.None));

        #endregion

        /// <summary>
        /// Only resolves the two roots; nothing is compared until DetectChanges runs.
        /// </summary>
        public DirectorySynchronization(IFileSystemServicesContainer fsContainer, [NotNull] string leftDirectoryPath, [NotNull] string rightDirectoryPath)
        {
            _fsContainer = fsContainer;
            if (leftDirectoryPath == null) throw new ArgumentNullException(nameof(leftDirectoryPath));
            if (rightDirectoryPath == null) throw new ArgumentNullException(nameof(rightDirectoryPath));


            LeftDirectory = _fsContainer.GetSmartDirectory(leftDirectoryPath);
            RightDirectory = _fsContainer.GetSmartDirectory(rightDirectoryPath);
        }

        #region Private methods

        #region Directory synchronization

        /// <summary>
        /// A file only on the left gives Transfer, and a file only on the right gives Delete. When
        /// both exist, the result is None if the sizes match and the left write time is not later
        /// than the right, otherwise Transfer. Example: both 10 bytes, left written 09:00 and right
        /// 10:00 give None, but left written 11:00 gives Transfer.
        /// </summary>
        private static SyncAction GetAction(FileSynchronizationTuple fileSynchronizationTuple)
        {
            var leftFile = fileSynchronizationTuple.LeftFile;
            var rightFile = fileSynchronizationTuple.RightFile;

            if (leftFile.Exists && !rightFile.Exists)
            {
                Logger.InfoFormat("\'{0}\' x \'{1}\' - not on local (transfer)", leftFile.FileName, rightFile.FileName);
                return SyncAction.Transfer;
            }
            if (!leftFile.Exists && rightFile.Exists)
            {
                Logger.InfoFormat("\'{0}\' x \'{1}\' - not on Steam (delete)", leftFile.FileName, rightFile.FileName);
                return SyncAction.Delete;
            }
            if (leftFile.Exists && rightFile.Exists)
            {
                try
                {
                    var sameSize = leftFile.GetLength() == rightFile.GetLength();
                    var leftDateIsEqualOrOlder = leftFile.LastWriteTimeUtc <= rightFile.LastWriteTimeUtc;
                    var areEqual = sameSize && leftDateIsEqualOrOlder;
                    if (areEqual)
                    {
                        // Equal-but-differently-timed files are logged; identical timestamps are
                        // not.
                        if (leftFile.LastWriteTimeUtc != rightFile.LastWriteTimeUtc)
                        {
                            Logger.InfoFormat("\'{0}\' x \'{1}\' - same ({2:u} x {3:u})", leftFile.FileName,
                                rightFile.FileName, leftFile.LastWriteTimeUtc, rightFile.LastWriteTimeUtc);
                        }
                        return SyncAction.None;
                    }
                    Logger.InfoFormat("\'{0}\' x \'{1}\' - diff ({2}x{3}; {4:u} x {5:u}", leftFile.FileName,
                        rightFile.FileName, leftFile.GetLength(), rightFile.GetLength(), leftFile.LastWriteTimeUtc,
                        rightFile.LastWriteTimeUtc);
                    return SyncAction.Transfer;
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
            // Reached when neither side exists or the comparison threw; both cases default to
            // Transfer.
            Logger.Error("Not possible - L and R doesn't exist");

            return SyncAction.Transfer;
        }

        #endregion

        #endregion

        #region Public methods

        /// <summary>
        /// List order matters: root first, then left subdirectories, then right-only ones. If
        /// SyncDir throws, the outer catch skips that directory's files, while a failing file skips
        /// only itself.
        /// </summary>
        public void Synchronize()
        {
            foreach (var directoryTuple in _directoryTuples)
            {
                try
                {
                    SyncDir(directoryTuple);

                    foreach (var synchronizationTuple in directoryTuple.Tuples)
                    {
                        try
                        {
                            SyncFile(synchronizationTuple);
                        }
                        catch (Exception e)
                        {
                            Logger.Warn(e);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e);
                }
            }
        }

        /// <summary>
        /// None does nothing. A Delete removes the right directory with its contents, so the Exists
        /// check in SyncFile then skips that directory's own file deletions.
        /// </summary>
        private static void SyncDir(DirectorySynchronizationTuple directoryTuple)
        {
            switch (directoryTuple.Action)
            {
                case SyncAction.Transfer:
                    Logger.InfoFormat("Creating directory {0}", directoryTuple.RightDirectory.FullName);
                    directoryTuple.RightDirectory.Create();
                    break;
                case SyncAction.Delete:
                    Logger.InfoFormat("Deleting directory {0}", directoryTuple.RightDirectory.FullName);
                    if (directoryTuple.RightDirectory.Exists)
                    {
                        directoryTuple.RightDirectory.Delete(true);
                    }
                    break;
            }
        }

        private void SyncFile(FileSynchronizationTuple synchronizationTuple)
        {
            switch (synchronizationTuple.SyncAction)
            {
                case SyncAction.Transfer:
                    TransferFile(synchronizationTuple);
                    break;
                case SyncAction.Delete:
                    Logger.InfoFormat("Deleting file {0}", synchronizationTuple.RightFile.FullName);
                    if (synchronizationTuple.RightFile.Exists)
                    {
                        _fsContainer.FileService.Delete(synchronizationTuple.RightFile.FullName);
                    }
                    break;
            }
        }

        private void TransferFile(FileSynchronizationTuple fileSynchronizationTuple)
        {
            var sw = Stopwatch.StartNew();
            Logger.InfoFormat("Transfering file to {0}", fileSynchronizationTuple.RightFile.FullName);
            // Copies with overwrite on because Transfer also covers files that exist on the right
            // but differ.
            _fsContainer.FileService.Copy(fileSynchronizationTuple.LeftFile.FullName, fileSynchronizationTuple.RightFile.FullName, true);

            sw.Stop();
            Logger.InfoFormat("Transfered file to {0}; time it took {1}", fileSynchronizationTuple.RightFile.FullName, sw.Elapsed);
        }

        /// <summary>
        /// Rebuilds everything from scratch, so actions from an earlier run are discarded.
        /// </summary>
        public void DetectChanges()
        {
            _directoryTuples.Clear();

            #region Initial tuple

            // The root pair with relative path "." is always added first, even when neither root
            // exists.
            var dtuple = new DirectorySynchronizationTuple()
            {
                LeftDirectory = this.LeftDirectory,
                RightDirectory = this.RightDirectory,
                RelativePath = ".",
            };
            DetectChangesInFolder(dtuple, this._fsContainer);
            _directoryTuples.Add(dtuple);

            #endregion

            var path = _fsContainer.PathService;

            #region Left directory tuples

            if (LeftDirectory.Exists)
            {
                foreach (var leftDir in LeftDirectory.EnumerableDirectories("*", SearchOption.AllDirectories))
                {
                    var directorySynchronizationTuple = new DirectorySynchronizationTuple()
                    {
                        LeftDirectory = leftDir,
                        RelativePath = FileSystemUtils.GetRelativePath(leftDir.FullName, LeftDirectory.FullName, true)
                    };
                    // The right counterpart sits at the same relative path under the right root,
                    // whether or not it exists.
                    directorySynchronizationTuple.RightDirectory = _fsContainer.GetSmartDirectory(path.Combine(RightDirectory.FullName, directorySynchronizationTuple.RelativePath));

                    DetectChangesInFolder(directorySynchronizationTuple, _fsContainer);
                    _directoryTuples.Add(directorySynchronizationTuple);
                }
            }
            #endregion

            #region Right directory tuples

            if (RightDirectory.Exists)
            {
                foreach (var rightDir in RightDirectory.EnumerableDirectories("*", SearchOption.AllDirectories))
                {
                    var dt = new DirectorySynchronizationTuple()
                    {
                        RightDirectory = rightDir,
                        RelativePath = FileSystemUtils.GetRelativePath(rightDir.FullName, RightDirectory.FullName, true)
                    };
                    dt.LeftDirectory = _fsContainer.GetSmartDirectory(path.Combine(LeftDirectory.FullName, dt.RelativePath));

                    // The variable is true only when no listed tuple has the same left path (exact
                    // string comparison), i.e. the directory was not found on the left. Example:
                    // left has A, and right has A and B; only B is added here.
                    var any = _directoryTuples.All(t => t.LeftDirectory.FullName != dt.LeftDirectory.FullName);
                    if (any)
                    {
                        DetectChangesInFolder(dt, _fsContainer);
                        _directoryTuples.Add(dt);
                    }
                }
            }
            #endregion

            // Left only gives Transfer and right only gives Delete. Both sides present, or
            // neither, gives None.
            foreach (var directorySynchronizationTuple in _directoryTuples)
            {
                if (directorySynchronizationTuple.LeftDirectory.Exists && !directorySynchronizationTuple.RightDirectory.Exists)
                {
                    directorySynchronizationTuple.Action = SyncAction.Transfer;
                }
                else if (!directorySynchronizationTuple.LeftDirectory.Exists && directorySynchronizationTuple.RightDirectory.Exists)
                {
                    directorySynchronizationTuple.Action = SyncAction.Delete;
                }
                else
                    directorySynchronizationTuple.Action = SyncAction.None;
            }
        }

        /// <summary>
        /// Looks only at files directly in the directory; subdirectories get their own tuples from
        /// DetectChanges.
        /// </summary>
        private static void DetectChangesInFolder(DirectorySynchronizationTuple dt, IFileSystemServicesContainer fsContainer)
        {
            dt.Tuples.Clear();

            if (dt.LeftDirectory.Exists)
            {
                foreach (var file in dt.LeftDirectory.EnumerateFiles("*", SearchOption.TopDirectoryOnly))
                {
                    var sfst = new FileSynchronizationTuple();
                    sfst.LeftFile = file;
                    sfst.RelativePath = FileSystemUtils.GetRelativePath(file.FullName, dt.LeftDirectory.FullName, true);
                    sfst.RightFile = fsContainer.GetSmartFile(fsContainer.PathService.Combine(dt.RightDirectory.FullName, sfst.RelativePath));

                    dt.Tuples.Add(sfst);
                }
            }
            if (dt.RightDirectory.Exists)
            {
                foreach (var file in dt.RightDirectory.EnumerateFiles("*", SearchOption.TopDirectoryOnly))
                {
                    var sfst = new FileSynchronizationTuple();
                    sfst.RightFile = file;
                    sfst.RelativePath = FileSystemUtils.GetRelativePath(file.FullName, dt.RightDirectory.FullName, true);
                    sfst.LeftFile = fsContainer.GetSmartFile(fsContainer.PathService.Combine(dt.LeftDirectory.FullName, sfst.RelativePath));

                    // Paths are compared case-insensitively, so a right file whose left
                    // counterpart is already listed is skipped. Left-side files are always kept.
                    var any = dt.Tuples.All(s => s.LeftFile.FullName.ToLower() != sfst.LeftFile.FullName.ToLower());
                    if (any)
                    {
                        dt.Tuples.Add(sfst);
                    }
                }
            }

            // Actions are computed only after both sides are merged, so each file is judged once.
            foreach (var tuple in dt.Tuples)
            {
                tuple.SyncAction = GetAction(tuple);
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs a left and right directory at the same relative path with the directory's action and
    /// its file tuples.
    /// </summary>
    public class DirectorySynchronizationTuple
    {
        public string RelativePath { get; set; }

        public SmartDirectoryInfo LeftDirectory { get; set; }

        public SmartDirectoryInfo RightDirectory { get; set; }

        /// <summary>
        /// Created in the constructor, so the list is never null. The setter is private, but
        /// callers can still change the contents.
        /// </summary>
        public IList<FileSynchronizationTuple> Tuples { get; private set; }

        public SyncAction Action { get; set; }

        public DirectorySynchronizationTuple()
        {
            Tuples = new List<FileSynchronizationTuple>();
        }

        public override string ToString()
        {
            return string.Format("{0} -> {1}: {2}", LeftDirectory.FullName, RightDirectory.FullName, Action);
        }
    }
}
