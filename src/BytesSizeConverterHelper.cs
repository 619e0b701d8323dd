namespace Utils
{
	/// <summary>
	/// Provides a helper class for working with byte sizes conversion.
	/// </summary>
	public class BytesSizeConverterHelper
	{ // ReSharper disable once InconsistentNaming
		public static float BytesToMegabytesSingle(ulong bytes)
		{
			// Uses binary units: 1048576 bytes gives 1.0. A float holds about seven significant
			// digits, so very large byte counts lose precision.
			return (float) bytes/1024/1024;
		} // ReSharper disable once InconsistentNaming
		public static uint BytesToMegabytesUInt32(ulong bytes)
		{
			// Truncates toward zero, so 1.9 MB gives 1.
			return (uint)BytesToMegabytesSingle(bytes);
		} // ReSharper disable once InconsistentNaming
		public static float BytesToKilobytesSingle(ulong bytes)
		{
			return (float)bytes / 1024;
		} // ReSharper disable once InconsistentNaming
		public static uint BytesToKilobytesUInt32(ulong bytes)
		{
			return (uint)BytesToKilobytesSingle(bytes);
		}
	}
}
