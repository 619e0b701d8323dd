/*
 * Bundles the file and path services with factories that create SmartFileInfo and
 * SmartDirectoryInfo objects by name.
 */
namespace Utils.IO
{
    public interface IFileSystemServicesContainer
    {
        IFile FileService { get; }

        IPath PathService { get; }

        SmartFileInfo GetSmartFile(string name);

        SmartDirectoryInfo GetSmartDirectory(string name);
    }
}
