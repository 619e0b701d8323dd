using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Utils.IO
{
    public static class FileSystemUtils
    {
        private const int CopyBufferSize = 81920;

        /// <summary>
        /// Full path with one separator style and no trailing separator, except for a root, so
        /// two spellings of one path give the same text.
        /// </summary>
        public static string NormalizePath(this string path)
        {
            var fullPath = Path.GetFullPath(path).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            var root = Path.GetPathRoot(fullPath);
            return fullPath.Length > root.Length ? fullPath.TrimEnd(Path.DirectorySeparatorChar) : fullPath;
        }

        public static string NormalizeFilePath(string path)
        {
            return path.NormalizePath();
        }

        public static string NormalizeDirectoryPath(string path)
        {
            return path.NormalizePath();
        }

        /// <summary>
        /// The path relative to basePath, or to the folder that holds basePath when it is a file.
        /// Example: "C:\a\b\c.txt" to the directory "C:\a" gives "b\c.txt". A path outside
        /// basePath comes back full.
        /// </summary>
        public static string GetRelativePath(string path, string basePath, bool basePathIsDirectory)
        {
            var baseDirectory = basePathIsDirectory ? NormalizeDirectoryPath(basePath) : Path.GetDirectoryName(NormalizeFilePath(basePath));
            var prefix = baseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = NormalizeFilePath(path);
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? fullPath.Substring(prefix.Length) : fullPath;
        }

        public static ulong GetFolderSize(string path)
        {
            return (ulong)new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        }

        public static ulong GetDriveFreeSpace(string path)
        {
            return (ulong)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;
        }

        /// <summary>
        /// Creates or truncates the file and sets it to the given length.
        /// </summary>
        public static void PreallocateFile(string path, long length)
        {
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                stream.SetLength(length);
            }
        }

        /// <summary>
        /// Writes source over destination in chunks. After each chunk the processed lengths of
        /// progressData grow by its size and progress, when given, receives them.
        /// </summary>
        public static async Task OverwriteFileAsync(string source, string destination, IProgress<FileProgressData> progress, FileProgressData progressData)
        {
            var buffer = new byte[CopyBufferSize];
            using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.Read, CopyBufferSize, true))
            using (var output = new FileStream(destination, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None, CopyBufferSize, true))
            {
                int read;
                while ((read = await input.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    await output.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    progressData.BatchProcessedLength += read;
                    progressData.CurrentFileProcessedLength += read;
                    progress?.Report(progressData);
                }
                // A destination preallocated longer than the source is cut to the copied length.
                output.SetLength(output.Position);
            }
        }
    }
}
