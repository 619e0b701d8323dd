using System.IO;
using System.Text;

namespace Utils.IO.PortableExecutable
{
    /// <summary>
    /// Reads the PE headers of a file and the names in its export directory.
    /// </summary>
    public static class PortableExecutableParser
    {
        private const ushort DosSignature = 0x5A4D; // "MZ"
        private const uint PeSignature = 0x00004550; // "PE\0\0"
        private const ushort Pe32Magic = 0x10B;
        private const ushort Pe32PlusMagic = 0x20B;

        /// <summary>
        /// A file that is not a PE, or is cut short, gives IsPortableExecutable false rather than
        /// an exception.
        /// </summary>
        public static PeInfo Parse(string path)
        {
            using (var reader = new BinaryReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)))
            {
                var info = new PeInfo();
                try
                {
                    Read(reader, info);
                }
                catch (IOException)
                {
                    info.IsPortableExecutable = false;
                    info.FunctionNames.Clear();
                }
                return info;
            }
        }

        private static void Read(BinaryReader reader, PeInfo info)
        {
            var stream = reader.BaseStream;
            if (reader.ReadUInt16() != DosSignature) return;
            stream.Seek(0x3C, SeekOrigin.Begin);
            var peHeaderOffset = reader.ReadUInt32();
            stream.Seek(peHeaderOffset, SeekOrigin.Begin);
            if (reader.ReadUInt32() != PeSignature) return;

            // COFF header: machine, section count, time stamp, symbol table, symbol count,
            // optional header size, characteristics.
            reader.ReadUInt16();
            var sectionCount = reader.ReadUInt16();
            stream.Seek(12, SeekOrigin.Current);
            var optionalHeaderSize = reader.ReadUInt16();
            reader.ReadUInt16();

            var optionalHeaderOffset = stream.Position;
            var magic = reader.ReadUInt16();
            if (magic == Pe32Magic) info.Bitness = Bitness.Bit32;
            else if (magic == Pe32PlusMagic) info.Bitness = Bitness.Bit64;
            else return;
            info.IsPortableExecutable = true;

            // The data directories follow the fields that PE32+ widens to 64 bits; the export
            // directory is the first of them.
            var directoriesOffset = optionalHeaderOffset + (magic == Pe32Magic ? 92 : 108);
            stream.Seek(directoriesOffset, SeekOrigin.Begin);
            var directoryCount = reader.ReadUInt32();
            var exportRva = reader.ReadUInt32();
            var exportSize = reader.ReadUInt32();
            if (directoryCount == 0 || exportRva == 0 || exportSize == 0) return;

            var sections = ReadSections(reader, optionalHeaderOffset + optionalHeaderSize, sectionCount);
            var exportOffset = ToFileOffset(sections, exportRva);
            if (exportOffset < 0) return;

            stream.Seek(exportOffset + 24, SeekOrigin.Begin);
            var nameCount = reader.ReadUInt32();
            reader.ReadUInt32(); // AddressOfFunctions
            var namesOffset = ToFileOffset(sections, reader.ReadUInt32());
            if (namesOffset < 0) return;

            for (var i = 0; i < nameCount; i++)
            {
                stream.Seek(namesOffset + 4 * i, SeekOrigin.Begin);
                var nameOffset = ToFileOffset(sections, reader.ReadUInt32());
                if (nameOffset < 0) continue;
                stream.Seek(nameOffset, SeekOrigin.Begin);
                info.FunctionNames.Add(ReadAsciiZ(reader));
            }
        }

        /// <summary>
        /// Each section as its virtual address, virtual size, raw size and raw data offset.
        /// </summary>
        private static uint[][] ReadSections(BinaryReader reader, long offset, int count)
        {
            var sections = new uint[count][];
            for (var i = 0; i < count; i++)
            {
                // Each 40-byte entry starts with an 8-byte name.
                reader.BaseStream.Seek(offset + 40 * i + 8, SeekOrigin.Begin);
                var virtualSize = reader.ReadUInt32();
                var virtualAddress = reader.ReadUInt32();
                var rawSize = reader.ReadUInt32();
                var rawOffset = reader.ReadUInt32();
                sections[i] = new[] { virtualAddress, virtualSize, rawSize, rawOffset };
            }
            return sections;
        }

        /// <summary>
        /// The file offset of a relative virtual address, or -1 when no section holds it.
        /// </summary>
        private static long ToFileOffset(uint[][] sections, uint rva)
        {
            foreach (var section in sections)
            {
                var size = section[1] > section[2] ? section[1] : section[2];
                if (rva >= section[0] && rva < (long)section[0] + size)
                    return rva - section[0] + (long)section[3];
            }
            return -1;
        }

        private static string ReadAsciiZ(BinaryReader reader)
        {
            var builder = new StringBuilder();
            byte b;
            while ((b = reader.ReadByte()) != 0)
            {
                builder.Append((char)b);
            }
            return builder.ToString();
        }
    }
}
