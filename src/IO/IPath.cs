/*
 * Abstraction over three System.IO.Path operations; PathService forwards each one to that class.
 */
namespace Utils.IO
{
    public interface IPath
    {
        string GetFileName(string path);

        string GetDirectoryName(string path);

        string Combine(string path1, string path2);
    }
}
