/*
 * Describes one archive file: name, stored hash, write time, size, and sets of keys and
 * signatures. Two instances are equal when the name matches case-sensitively, the size matches and
 * the write times are within 1 ms; the hash and the sets are not compared. PboMetaDataCollection
 * indexes instances by file name, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace Utils.GameData
{
    public class PboMetaData
    {
        public PboMetaData(string filename, byte[] hash, DateTime lastWriteTimeUtc, long fileSize)
        {
            FileName = filename;
            Hash = hash;
            // Both sets start empty and their setters are private, so callers fill them in place.
            MatchingKeys = new HashSet<BiKey>();
            Signatures = new HashSet<BiSignature>();
            LastWriteTimeUtc = lastWriteTimeUtc;
            FileSize = fileSize;
        }

        public string FileName { get; set; }
        public HashSet<BiSignature> Signatures { get; private set; }
        public byte[] Hash { get; private set; }
        public HashSet<BiKey> MatchingKeys { get; private set; }
        public DateTime LastWriteTimeUtc { get; set; }
        public long FileSize { get; set; }

        protected bool Equals(PboMetaData other)
        {
            return string.Equals(FileName, other.FileName) && DateTimeExtension.Equals(this.LastWriteTimeUtc, other.LastWriteTimeUtc, TimeSpan.FromMilliseconds(1)) && FileSize == other.FileSize;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type check, so a subclass instance never equals a base-class instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PboMetaData)obj);
        }

        /// <summary>
        /// The write time is left out, since Equals allows it 1 ms of slack.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (FileName != null ? FileName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ FileSize.GetHashCode();
                return hashCode;
            }
        }
    }

    public class PboMetaDataCollection : System.Collections.ObjectModel.KeyedCollection<string, PboMetaData>
    {
        public PboMetaDataCollection() : base(StringComparer.InvariantCultureIgnoreCase)
        { }

        protected override string GetKeyForItem(PboMetaData item)
        {
            // The key is the file name as stored, so lookups must use the same path form,
            // differing at most in case.
            return item.FileName;
        }
    }
}
