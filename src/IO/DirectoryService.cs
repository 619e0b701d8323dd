/*
 * Implements IDirectory by forwarding each call to the matching static System.IO.Directory method,
 * so code written against IDirectory acts on the real file system.
 */
using System.Collections.Generic;
using System.IO;

namespace Utils.IO
{
    /// <summary>
    /// IDirectory over System.IO.Directory.
    /// </summary>
    public class DirectoryService : IDirectory
    {
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Without the recursive flag, Directory.Delete throws IOException when the directory is
        /// not empty.
        /// </summary>
        public void Delete(string path)
        {
            Directory.Delete(path);
        }

        public void Delete(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        /// <summary>
        /// The entries are produced lazily as the sequence is iterated, not collected up front.
        /// </summary>
        public IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateDirectories(path, searchPattern, searchOption);
        }

        public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(path, searchPattern, searchOption);
        }
    }
}
