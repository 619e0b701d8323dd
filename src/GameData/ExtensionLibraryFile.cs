/*
 * Describes one DLL found during a check: its path, a bitness, and a status, from which the
 * constructor derives IsCorrect and IsRvExtension by testing for Ok.
 */
using Utils.IO.PortableExecutable;

namespace Utils.GameData
{
    public class ExtensionLibraryFile
    {
        /// <summary>
        /// Error code
        /// </summary>
        public ElfStatus Status { get; set; }

        /// <summary>
        /// True if file deemed correct.
        /// </summary>
        public bool IsCorrect { get; set; }

        /// <summary>
        /// Absolute path of the file
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// Holds whichever bitness the creator passes: the bitness implied by the name for
        /// extension files, and the parsed one for other DLLs.
        /// </summary>
        public Bitness Bitness { get; set; }

        /// <inheritdoc cref="IsCorrect"/>
        public bool IsCorrect32Bit
        {
            get { return Bitness == Bitness.Bit32 && IsCorrect; }
        }

        /// <inheritdoc cref="IsCorrect"/>
        public bool IsCorrect64Bit
        {
            get { return Bitness == Bitness.Bit64 && IsCorrect; }
        }

        public bool IsRvExtension { get; set; }
        public ExtensionLibraryFile(string path, Bitness expectedBitness, ElfStatus status)
        {
            FullName = path;
            Bitness = expectedBitness;
            Status = status;
            IsCorrect = status == ElfStatus.Ok;
            // False for every non-Ok status, including WrongBitness files, which do export an
            // extension.
            IsRvExtension = status == ElfStatus.Ok;
        }
    }
}
