/*
 * Serializable cache record for one archive path, holding its write time and the signatures
 * matched to it; IsUpdated is not a data member, so it is not serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Utils.GameData
{
    [DataContract]
    public class PboCacheItem
    {
        public PboCacheItem()
        {
            MatchingSignatures = new HashSet<BiSignatureCacheItem>();
        }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public DateTime LastWriteTimeUtc { get; set; }

        [DataMember]
        public HashSet<BiSignatureCacheItem> MatchingSignatures { get; set; }

        public bool IsUpdated { get; set; }
    }
}
