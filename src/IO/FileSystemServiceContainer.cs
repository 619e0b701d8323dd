/*
 * Bundles file, directory and path services, fixed at construction, and hands the same three to
 * every smart file or directory object it creates; FromDefault wires in the default
 * implementations.
 */
namespace Utils.IO
{
	public class FileSystemServiceContainer : IFileSystemServicesContainer
	{
		public IFile FileService { get; private set; }

		public IDirectory DirectoryService { get; private set; }

		public IPath PathService { get; private set; }

		public FileSystemServiceContainer(IFile fileService, IDirectory directoryService, IPath pathService)
		{
			FileService = fileService;
			DirectoryService = directoryService;
			PathService = pathService;
		}

		/// <summary>
		/// Each call builds a new wrapper; nothing is cached per name.
		/// </summary>
		public SmartFileInfo GetSmartFile(string name)
		{
			return new SmartFileInfo(FileService, DirectoryService, PathService, name);
		}

		public SmartDirectoryInfo GetSmartDirectory(string name)
		{
			return new SmartDirectoryInfo(FileService, DirectoryService, PathService, name);
		}

		public static IFileSystemServicesContainer FromDefault()
		{
			return new FileSystemServiceContainer(new FileService(), new DirectoryService(), new PathService());
		}
	}
}
