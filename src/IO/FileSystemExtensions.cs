namespace Utils.IO
{
	using System.IO;
	using System.Linq;
	using System;

	public static class FileSystemExtensions
	{
		/// <summary>
		/// Determines if the specified directory is empty.
		/// </summary>
		/// <param name="directoryInfo">The directory info.</param>
		/// <returns></returns>
		public static bool IsEmpty(this DirectoryInfo directoryInfo)
		{
			// Any stops at the first file or subfolder found, so a large folder is not listed in
			// full. A folder that does not exist throws rather than reporting empty.
			return !directoryInfo.EnumerateFileSystemInfos().Any();
		}


		/// <summary>
		/// Determines whether [is same] [the specified d].
		/// </summary>
		/// <param name="d">The d.</param>
		/// <param name="otherDirectory">The other directory info.</param>
		/// <returns><c>true</c> if [is same] [the specified d]; otherwise, <c>false</c>.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// d
		/// or
		/// otherDirectory
		/// </exception>
		public static bool IsSame(this DirectoryInfo d, DirectoryInfo otherDirectory)
		{
			if (d == null)
			{
				throw new ArgumentNullException(nameof(d));
			}

			if (otherDirectory == null)
			{
				throw new ArgumentNullException(nameof(otherDirectory));
			}
			// Both paths are normalised first, so two spellings of the same folder compare equal.
			// The check is on strings only, so folders that do not exist can still match.
			string left = FileSystemUtils.NormalizeDirectoryPath(d.FullName);
			string right = FileSystemUtils.NormalizeDirectoryPath(otherDirectory.FullName);
			// Paths that differ only in letter case count as the same.
			return string.Equals(left, right, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Determines whether [is same] [the specified f].
		/// </summary>
		/// <param name="f">The f.</param>
		/// <param name="otherFileInfo">The other file info.</param>
		/// <returns><c>true</c> if [is same] [the specified f]; otherwise, <c>false</c>.</returns>
		/// <exception cref="System.ArgumentNullException">
		/// f
		/// or
		/// otherFileInfo
		/// </exception>
		public static bool IsSame(this FileInfo f, FileInfo otherFileInfo)
		{
			if (f == null)
			{
				throw new ArgumentNullException(nameof(f));
			}

			if (otherFileInfo == null)
			{
				throw new ArgumentNullException(nameof(otherFileInfo));
			}

			// Only the full names are compared here, with no normalisation and no check that
			// either file exists.
			string left = f.FullName;
			string right = otherFileInfo.FullName;
			return string.Equals(left, right, StringComparison.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Normalizes the specified file information.
		/// </summary>
		/// <param name="fileInfo">The file information.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">fileInfo</exception>
		public static FileInfo Normalize(this FileInfo fileInfo)
		{
			if (fileInfo == null)
			{
				throw new ArgumentNullException(nameof(fileInfo));
			}

			// Returns a new FileInfo built from the normalised path; the instance passed in is
			// left as it is.
			return FileSystemInfoFactory.CreateFileInfo(fileInfo.FullName);
		}

		/// <summary>
		/// Normalizes the specified directory information.
		/// </summary>
		/// <param name="directoryInfo">The directory information.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">directoryInfo</exception>
		public static DirectoryInfo Normalize(this DirectoryInfo directoryInfo)
		{
			if (directoryInfo == null)
			{
				throw new ArgumentNullException(nameof(directoryInfo));
			}
			return FileSystemInfoFactory.CreateDirectoryInfo(directoryInfo.FullName);
		}

	}
}
