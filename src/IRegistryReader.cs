/*
 * Declares registry reads by path and key: DWORD as nullable int, or string.
 */
namespace Utils
{
    public interface IRegistryReader
    {
        int? GetDword(string registryPath, string key);
        string GetString(string registryPath, string key);
    }
}
