/*
 * Wraps a file path: name, existence, timestamps and attributes come from the injected services,
 * while the length is read directly through System.IO.FileInfo on the normalized path.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Utils.IO;

namespace Utils.IO
{
    public class SmartFileInfo : SmartFileSystemObject
    {
        private readonly IFile _fileService;
        private readonly IDirectory _directoryService;
        private readonly IPath _pathService;

        public string FileName => _pathService.GetFileName(FullName);

        /// <summary>
        /// Builds a new directory wrapper on every call, sharing this file's services.
        /// </summary>
        public override SmartDirectoryInfo Parent => new SmartDirectoryInfo(_fileService, _directoryService, _pathService, _pathService.GetDirectoryName(FullName));

        /// <summary>
        /// Unlike SmartDirectoryInfo.Exists, this checks the normalized path.
        /// </summary>
        public override bool Exists => _fileService.Exists(NormalizedFullName);

        public override ulong GetLength()
        {
            var fileInfo = new System.IO.FileInfo(NormalizedFullName);
            // File lengths are never negative, so the cast keeps the value.
            return (ulong)fileInfo.Length;
        }

        public override Task<ulong> GetLengthAsync()
        {
            var fileInfo = new System.IO.FileInfo(NormalizedFullName);
            // The length is read synchronously, and an already completed task is returned.
            return Task.FromResult((ulong)fileInfo.Length);
        }

        public DateTime LastWriteTimeUtc => _fileService.GetLastWriteTimeUtc(NormalizedFullName);

        public DateTime LastAccessTimeUtc => _fileService.GetLastAccessTimeUtc(NormalizedFullName);

        public DateTime CreationTimeUtc => _fileService.GetCreationTimeUtc(NormalizedFullName);

        public FileAttributes FileAttributes => _fileService.GetAttributes(NormalizedFullName);

        public SmartFileInfo(IFile fileService, IDirectory directoryService, IPath pathService, string name)
            : base(name)
        {
            _fileService = fileService;
            _directoryService = directoryService;
            _pathService = pathService;
            NormalizedFullName = FileSystemUtils.NormalizeFilePath(name);
        }
    }
}
