namespace Utils.IO
{
	using System;

	/// <summary>
	/// Snapshot of copy progress for a whole batch and for the file being copied now; lengths are
	/// in bytes.
	/// </summary>
	public struct FileProgressData
	{

		/// <summary>
		/// The total file size that has been processed for the entire batch.
		/// </summary>
		public long BatchProcessedLength { get; set; }

		/// <summary>
		/// The total file size for the entire batch.
		/// </summary>
		public long BatchTotalLength { get; set; }

		/// <summary>
		/// The length of the file that is being processed.
		/// </summary>
		public long CurrentFileLength { get; set; }

		/// <summary>
		/// The length of the file that has been processed.
		/// </summary>
		public long CurrentFileProcessedLength { get; set; }

		/// <summary>
		/// Gets the destination file that is currently being processed.
		/// </summary>
		public string CurrentDestinationFile { get; set; }

		/// <summary>
		/// Gets the source file of the file that is being processed.
		/// </summary>
		public string CurrentSourceFile { get; set; }

		/// <summary>
		/// Gets the percentage of the number of bytes that has been processed of the entire batch.
		/// </summary>
		public float Progress
		{
			get
			{
				// A zero or negative total reports 0 rather than dividing by zero, which in float
				// gives NaN or Infinity. Example: 250 of 1000 bytes gives 25.
				if (this.BatchTotalLength > 0)
				{
					return (float)(100 * this.BatchProcessedLength) / (float)this.BatchTotalLength;
				}
				return 0.0f;
			}
		}

		/// <summary>
		/// Gets the progress of the current file being copied from 0 to 100
		/// </summary>
		public float CurrentFileProgress
		{
			get
			{
				// Same guard as the batch figure, so an empty file or one with unknown length
				// reads as 0 rather than NaN.
				if (this.CurrentFileLength > 0)
				{
					return (float)(100 * this.CurrentFileProcessedLength) / (float)this.CurrentFileLength;
				}
				return 0.0f;
			}
		}
	}

}
