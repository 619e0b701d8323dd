/*
 * Converts byte counts to kilobytes or megabytes by multiplying by precomputed 1/1024 factors, so
 * 1048576 bytes gives 1.0 megabyte or 1024.0 kilobytes.
 */
namespace Utils
{
    public static class UnitConverter
    {
        public static class Bytes
        {
            private const float ToMegaBytes = 1.0f / 1024 / 1024;
            private const float ToKiloBytes = 1.0f / 1024;

            public static float BytesToMegabytes(ulong bytes)
            {
                return bytes * ToMegaBytes;
            }

            public static float BytesToKilobytes(ulong bytes)
            {
                return bytes * ToKiloBytes;
            }
        }
    }
}
