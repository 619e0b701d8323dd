/*
 * Whether a portable executable is 32-bit (PE32) or 64-bit (PE32+).
 */
namespace Utils.IO.PortableExecutable
{
    public enum Bitness
    {
        Bit32,
        Bit64
    }
}
