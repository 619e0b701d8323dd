using System.Collections.Generic;

namespace Utils.IO.PortableExecutable
{
    /// <summary>
    /// What PortableExecutableParser read from one file. A file that is not a PE has
    /// IsPortableExecutable false and no function names.
    /// </summary>
    public class PeInfo
    {
        public PeInfo()
        {
            FunctionNames = new List<string>();
        }

        public bool IsPortableExecutable { get; set; }

        public Bitness Bitness { get; set; }

        public bool Is32Bit
        {
            get { return IsPortableExecutable && Bitness == Bitness.Bit32; }
        }

        public bool Is64Bit
        {
            get { return IsPortableExecutable && Bitness == Bitness.Bit64; }
        }

        /// <summary>
        /// Names that the file exports, in the order of its export name table.
        /// </summary>
        public IList<string> FunctionNames { get; private set; }
    }
}
