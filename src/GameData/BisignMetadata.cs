/*
 * Mutable record of a signature file's name, last UTC write time, size, key name, key bytes and
 * signature bytes; the constructor stores every argument as given, without any checks, so nulls
 * are kept.
 */
using System;

namespace Utils.GameData
{
    public class BisignMetadata
    {
        public string FileName { get; set; }
        public DateTime LastWriteTimeUtc { get; set; }
        public long FileSize { get; set; }
        public string KeyName { get; set; }
        public byte[] KeyData { get; set; }
        public byte[] SignatureData { get; set; }

        public BisignMetadata(string fileName, DateTime lastWriteTimeUtc, long fileSize, string keyName, byte[] keyData, byte[] signatureData)
        {
            FileName = fileName;
            LastWriteTimeUtc = lastWriteTimeUtc;
            FileSize = fileSize;
            KeyName = keyName;
            KeyData = keyData;
            SignatureData = signatureData;
        }
    }
}
