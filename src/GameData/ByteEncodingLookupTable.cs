/*
 * Converts bytes to lowercase hexadecimal ASCII, writing two output bytes per input byte. A
 * 256-entry table is built once and packs each byte's two hex characters into one UInt16, high
 * character first.
 */
using System;

namespace Utils.GameData
{
    internal class ByteEncodingLookupTable
    {
        private static readonly UInt16[] ByteLookup = CreateByteLookUp();

        private static UInt16[] CreateByteLookUp()
        {
            var lookupDictionary = new UInt16[256];
            for (int i = 0; i < lookupDictionary.Length; i++)
            {
                var tmp = i.ToString("x2");
                // Example: 0xAB formats as "ab", so the entry is ('a' << 8) + 'b' = 0x6162, and
                // WriteToArray then writes 0x61 followed by 0x62.
                lookupDictionary[i] = (UInt16) ((tmp[0] << 8) + tmp[1]);
            }
            return lookupDictionary;
        }

        public static void WriteToArray(byte[] array, int index, byte value)
        {
            array[index] = (byte)(ByteLookup[value] >> 8);
            array[index + 1] = (byte)ByteLookup[value];
        }

        public static byte[] Reencode(byte[] hash)
        {
            var result = new byte[hash.Length * 2];
            for (int i = 0; i < hash.Length; i++)
            {
                WriteToArray(result, i * 2, hash[i]);
            }
            return result;
        }
    }
}
