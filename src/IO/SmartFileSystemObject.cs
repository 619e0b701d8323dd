/*
 * Base for file and directory wrappers. It holds the raw FullName and a normalized path that each
 * subclass fills in, and bases equality and hashing on the normalized path. Two wrappers for the
 * same location therefore compare equal and hash alike even when their raw names differ.
 */
using System;
using System.Threading.Tasks;

namespace Utils.IO
{
    public abstract class SmartFileSystemObject : IEquatable<SmartFileSystemObject>
    {
        public string FullName { get; set; }

        public string NormalizedFullName { get; set; }

        public abstract SmartDirectoryInfo Parent { get; }

        public abstract bool Exists { get; }

        public abstract Task<ulong> GetLengthAsync();

        public abstract ulong GetLength();

        protected SmartFileSystemObject(string name)
        {
            // Only FullName is set here; NormalizedFullName stays null until the subclass
            // constructor assigns it.
            FullName = name;
        }

        public bool Equals(SmartFileSystemObject other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Ordinal, case-sensitive comparison; this overload does not check that both objects
            // have the same type.
            return string.Equals(NormalizedFullName, other.NormalizedFullName);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The runtime types must match, so a file and a directory with the same normalized
            // path are unequal through this overload.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((SmartFileSystemObject)obj);
        }

        public override int GetHashCode()
        {
            // Returns 0 for a null path, consistent with string.Equals treating two nulls as
            // equal.
            if (NormalizedFullName == null) return 0;
            return NormalizedFullName.GetHashCode();
        }

        public static bool operator ==(SmartFileSystemObject left, SmartFileSystemObject right)
        {
            // Static object.Equals handles null operands, then calls the Equals(object) override.
            return Equals(left, right);
        }

        public static bool operator !=(SmartFileSystemObject left, SmartFileSystemObject right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return "NFS: " + FullName;
        }
    }
}
