/*
 * Value type holding a directory's subdirectory count, file count and byte size, with
 * field-by-field equality.
 */
namespace Utils.IO
{
	public struct DirectoryMeasure
	{
		public DirectoryMeasure(int subDirectoryCount, int filesCount, ulong size)
			: this()
		{
			SubDirectoryCount = subDirectoryCount;
			FilesCount = filesCount;
			Size = size;
		}

		public int SubDirectoryCount { get; private set; }

		public int FilesCount { get; private set; }

		public ulong Size { get; private set; }

		public override bool Equals(object obj)
		{
			if (!(obj is DirectoryMeasure))
			{
				return false;
			}
			var measure = (DirectoryMeasure)obj;
			return Size == measure.Size && FilesCount == measure.FilesCount && SubDirectoryCount == measure.SubDirectoryCount;
		}

		public override int GetHashCode()
		{
			// Size keeps only its low 32 bits; Size 5 with FilesCount 1 and no subdirectories
			// gives 5 ^ 65536 = 65541.
			return (int)Size ^ (FilesCount << 16) ^ (SubDirectoryCount << 24);
		}

	}
}
