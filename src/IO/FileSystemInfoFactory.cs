namespace Utils.IO
{
	using System.IO;

	public static class FileSystemInfoFactory
	{
		/// <summary>
		/// Creates a <see cref="FileSystemInfo"/> from the specified path.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <returns></returns>
		public static FileSystemInfo Create(string path)
		{
			string normalizedPath = path.NormalizePath();

			bool isFile = File.Exists(normalizedPath);
			bool isFolder = Directory.Exists(normalizedPath);

			// A path that is both a file and a folder is treated as a file. A path that is neither
			// also becomes a FileInfo, so a missing folder comes back as a file.
			if (!isFile)
			{
				if (isFolder)
				{
					return new DirectoryInfo(normalizedPath);
				}
			}

			return new FileInfo(normalizedPath);
		}

		/// <summary>
		/// Creates the file information.
		/// </summary>
		/// <param name="path">The file path.</param>
		/// <returns></returns>
		public static FileInfo CreateFileInfo(string path)
		{
			return new FileInfo(path.NormalizePath());
		}

		/// <summary>
		/// Creates the directory information.
		/// </summary>
		/// <param name="path">The path to the directory.</param>
		/// <returns></returns>
		public static DirectoryInfo CreateDirectoryInfo(string path)
		{
			return new DirectoryInfo(path.NormalizePath());
		}
	}
}
