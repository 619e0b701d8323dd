/*
 * Serializable cache record that pairs a file's name and last UTC write time with a signature name
 * and a nullable match flag.
 */
using System;
using System.Runtime.Serialization;

namespace Utils.GameData
{
    [DataContract]
    public class BiSignatureCacheItem
    {
        [DataMember]
        public DateTime LastWriteTimeUtc { get; set; }

        [DataMember]
        public string SignatureName { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public bool? Match { get; set; }
    }
}
