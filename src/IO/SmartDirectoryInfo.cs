/*
 * Wraps a directory path and routes existence checks, creation, deletion and enumeration through
 * injected IFile, IDirectory and IPath services. Every SmartDirectoryInfo and SmartFileInfo it
 * produces gets the same three services. Parent and size bypass the services: they call System.IO
 * and FileSystemUtils on the normalized path.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Utils.IO;

namespace Utils.IO
{
    public class SmartDirectoryInfo : SmartFileSystemObject
    {
        private readonly IFile _fileService;
        private readonly IDirectory _directoryService;
        private readonly IPath _pathService;

        public override SmartDirectoryInfo Parent
        {
            get
            {
                // GetParent returns null for a root, so Parent is null there.
                var parentDir = System.IO.Directory.GetParent(NormalizedFullName);
                if (parentDir != null)
                    return new SmartDirectoryInfo(_fileService, _directoryService, _pathService, parentDir.FullName);
                return null;
            }
        }

        /// <summary>
        /// Checks the path as given, not the normalized form.
        /// </summary>
        public override bool Exists => _directoryService.Exists(FullName);

        public SmartDirectoryInfo(IFile fileService, IDirectory directoryService, IPath pathService, string name)
            : base(name)
        {
            _fileService = fileService;
            _directoryService = directoryService;
            _pathService = pathService;
            // Set after the base constructor assigns FullName; base equality and hashing depend on
            // it.
            NormalizedFullName = FileSystemUtils.NormalizeDirectoryPath(name);
        }

        public void Create()
        {
            _directoryService.CreateDirectory(FullName);
        }

        public void Delete()
        {
            _directoryService.Delete(FullName);
        }

        public void Delete(bool recursive)
        {
            // With recursive true, contents are removed as well; otherwise the behaviour is left
            // to the directory service.
            _directoryService.Delete(FullName, recursive);
        }

        public override ulong GetLength()
        {
            return FileSystemUtils.GetFolderSize(NormalizedFullName);
        }

        public override Task<ulong> GetLengthAsync()
        {
            // Runs the synchronous folder-size walk on the thread pool.
            return Task.Run(() => GetLength());
        }

        public IEnumerable<SmartDirectoryInfo> EnumerableDirectories(string searchPattern, System.IO.SearchOption searchOption)
        {
            // The Select is lazy, so each wrapper is created only as the sequence is enumerated.
            return _directoryService.EnumerateDirectories(
                FullName,
                searchPattern,
                searchOption).Select(t => new SmartDirectoryInfo(_fileService, _directoryService, _pathService, t));
        }

        public IEnumerable<SmartFileInfo> EnumerateFiles(string searchPattern, System.IO.SearchOption searchOption)
        {
            return _directoryService.EnumerateFiles(
                FullName,
                searchPattern,
                searchOption).Select(t => new SmartFileInfo(_fileService, _directoryService, _pathService, t));
        }
    }
}
