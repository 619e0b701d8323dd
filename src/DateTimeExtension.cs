using System;

namespace Utils
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// True when the two times differ by no more than the tolerance, in either direction.
        /// </summary>
        public static bool Equals(DateTime first, DateTime second, TimeSpan tolerance)
        {
            return (first - second).Duration() <= tolerance;
        }
    }
}
