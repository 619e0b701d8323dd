/*
 * Records a file's name, last write time in UTC and length in bytes as a data contract; FromFile
 * reads the time and length from the file system.
 */
using System;
using System.Runtime.Serialization;

namespace Utils.GameData
{
    [DataContract]
    public class Stamp
    {
        public Stamp(string fileName, DateTime lastWriteTimeUtc, long length)
        {
            FileName = fileName;
            LastWriteTimeUtc = lastWriteTimeUtc;
            Length = length;
        }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public DateTime LastWriteTimeUtc { get; set; }

        [DataMember]
        public long Length { get; set; }

        /// <summary>
        /// FileInfo.Length throws for a missing file, so FromFile needs an existing path.
        /// </summary>
        public static Stamp FromFile(string fileName)
        {
            var fi = new System.IO.FileInfo(fileName);
            return new Stamp(fileName, fi.LastWriteTimeUtc, fi.Length);
        }
    }
}
