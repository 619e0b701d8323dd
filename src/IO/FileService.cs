/*
 * Implements IFile by forwarding each call to the matching static System.IO.File method, including
 * the UTC timestamp getters and the attributes.
 */
using System;
using System.IO;

namespace Utils.IO
{
    /// <summary>
    /// IFile over System.IO.File.
    /// </summary>
    public class FileService : IFile
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The UTC variants give times that compare the same whatever the local time zone.
        /// </summary>
        public DateTime GetLastWriteTimeUtc(string path)
        {
            return File.GetLastWriteTimeUtc(path);
        }

        public DateTime GetLastAccessTimeUtc(string path)
        {
            return File.GetLastAccessTimeUtc(path);
        }

        public DateTime GetCreationTimeUtc(string path)
        {
            return File.GetCreationTimeUtc(path);
        }

        public FileAttributes GetAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// With overwrite false, File.Copy throws IOException if the destination already exists.
        /// </summary>
        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            File.Copy(sourceFileName, destFileName, overwrite);
        }
    }
}
