using System;
using System.IO;

namespace Utils.Tests
{
    /// <summary>
    /// A fresh folder under the system temp folder, deleted with everything in it on Dispose.
    /// </summary>
    public sealed class TempDirectory : IDisposable
    {
        public TempDirectory()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "utils-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }

        /// <summary>
        /// Writes the bytes to a path relative to this folder, creating the folders on the way,
        /// and returns the full path.
        /// </summary>
        public string Write(string relativePath, byte[] content)
        {
            var fullPath = System.IO.Path.Combine(Path, relativePath);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(fullPath));
            File.WriteAllBytes(fullPath, content);
            return fullPath;
        }

        public string Write(string relativePath, string content)
        {
            return Write(relativePath, System.Text.Encoding.UTF8.GetBytes(content));
        }

        public void Dispose()
        {
            if (Directory.Exists(Path)) Directory.Delete(Path, true);
        }
    }
}
