/*
 * An IOException whose message names the drive and gives the required and free byte counts; note
 * that the constructor takes free space first.
 */
using System.IO;

namespace Utils.IO
{
    public class NotEnoughDiskSpaceException : IOException
    {
        public NotEnoughDiskSpaceException(ulong freeSpace, string driveName, ulong requiredSpace)
            : base(string.Format("Not enough free space on {0}: {1} bytes required, {2} bytes free.", driveName, requiredSpace, freeSpace))
        {
        }
    }
}
