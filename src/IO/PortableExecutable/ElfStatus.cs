namespace Utils.IO.PortableExecutable
{
    /// <summary>
    /// The verdict on one extension library file.
    /// </summary>
    public enum ElfStatus
    {
        Ok,
        NoPortableExecutable,
        NoRvExtension,
        WrongBitness
    }
}
