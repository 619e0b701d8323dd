/*
 * Implements IPath by forwarding each call to System.IO.Path.
 */
using System.IO;

namespace Utils.IO
{
    /// <summary>
    /// IPath over System.IO.Path.
    /// </summary>
    public class PathService : IPath
    {
        public string GetFileName(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// Returns null for a root path or for null input, as Path.GetDirectoryName does.
        /// </summary>
        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }
    }
}
