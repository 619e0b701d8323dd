/*
 * Abstraction over directory operations that mirrors System.IO.Directory; DirectoryService is the
 * implementation that forwards each member to that class.
 */
using System.Collections.Generic;
using System.IO;

namespace Utils.IO
{
    public interface IDirectory
    {
        bool Exists(string path);

        void CreateDirectory(string path);

        void Delete(string path);

        void Delete(string path, bool recursive);

        IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption);

        IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);
    }
}
