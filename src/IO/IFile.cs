/*
 * Abstraction over file existence, UTC timestamps, attributes, deletion and copying that mirrors
 * System.IO.File; FileService forwards each member to it.
 */
using System;
using System.IO;

namespace Utils.IO
{
    public interface IFile
    {
        bool Exists(string path);

        DateTime GetLastWriteTimeUtc(string path);

        DateTime GetLastAccessTimeUtc(string path);

        DateTime GetCreationTimeUtc(string path);

        FileAttributes GetAttributes(string path);

        void Delete(string path);

        void Copy(string sourceFileName, string destFileName, bool overwrite);
    }
}
