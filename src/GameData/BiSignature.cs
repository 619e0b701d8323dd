using System;
using System.Linq;
using System.IO;
using System.Text;

namespace Utils.GameData
{
    /// <summary>
    /// Container of BISign signature public key and *.bi? data that has been signed together.
    /// 
    ///     For more information about Bisign, see http://community.bistudio.com/wiki/Bisign_Plugin.
    /// </summary>
    public class BiSignature
    {
        /// <summary>
        /// Name of public key.
        /// </summary>
        [NotNull]
        public string KeyName { get; private set; }

        /// <summary>
        /// Public key starting with 06 0x02 0x00 0x00 0x00 0x24 0x00 0x00 0x52 0x53 0x41 0x31 byte sequence.
        /// </summary>
        [NotNull]
        public byte[] PublicKey { get; private set; }

        /// <summary>
        /// 0x80 bytes signature.
        /// </summary>
        [NotNull]
        public byte[] Signature2 { get; private set; }

        /// <param name="keyName">Name of public key</param>
        /// <param name="publicKeyData">Public key data</param>
        /// <param name="sigData">0x80 bytes signature</param>
        /// <exception cref="ArgumentNullException"/>
        public BiSignature([NotNull] string keyName, [NotNull] byte[] publicKeyData, [NotNull] byte[] sigData)
        {
            if (keyName == null) throw new ArgumentNullException("keyName");
            if (publicKeyData == null) throw new ArgumentNullException("publicKeyData");
            if (sigData == null) throw new ArgumentNullException("sigData");

            KeyName = keyName;
            PublicKey = publicKeyData;
            Signature2 = sigData;
        }

        /// <param name="path">Path of the .bisign file</param>
        public static BiSignature FromFile(string path)
        {
            // FileShare.ReadWrite lets the file open while another handle has it open for reading
            // or writing.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                return FromStream(fs);
        }

        /// <exception cref="InvalidOperationException">Public key or signature length exceeded the limit.</exception>
        public static BiSignature FromStream(Stream stream)
        {
            // Expected layout: a zero-terminated name, a uint32 key length, the key bytes, a
            // uint32 signature length, then the signature bytes. Any bytes after that are not
            // read.
            var keyNameBuilder = new StringBuilder();
            // Disposing the reader also closes the caller's stream.
            using (var br = new BinaryReader(stream))
            {
                while (br.PeekChar() > 0)
                {
                    keyNameBuilder.Append((char)br.ReadByte());
                }
                br.ReadByte(); // Skip NULL byte
                // A stored value of 0x80000000 or more turns negative in the int cast, and lengths
                // from 0x8000 up are rejected as well.
                var nLength = (int)br.ReadUInt32();
                if (nLength < 0 || nLength >= 0x8000) throw new InvalidOperationException("Public key length exceeded the limit.");
                var publicKeyData = br.ReadBytes(nLength);
                // The signature length follows the key bytes directly, with the same limit.
                var sLength = (int)br.ReadUInt32();
                if (sLength < 0 || sLength >= 0x8000) throw new InvalidOperationException("Signature length exceeded the limit.");
                var sigData = br.ReadBytes(sLength);

                // The signature is stored in the reverse of its file order, and Equals compares
                // that reversed form.
                return new BiSignature(keyNameBuilder.ToString(), publicKeyData, sigData.Reverse().ToArray());
            }
        }
        public bool Equals([CanBeNull] BiSignature other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(KeyName, other.KeyName, StringComparison.InvariantCulture) && PublicKey.SequenceEqual(other.PublicKey) && Signature2.SequenceEqual(other.Signature2);
        }

        public override bool Equals([CanBeNull] object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((BiSignature) obj);
        }

        /// <summary>
        /// Only the name is hashed, which stays consistent with Equals because equal signatures
        /// share a name.
        /// </summary>
        public override int GetHashCode()
        {
            return StringComparer.InvariantCulture.GetHashCode(KeyName) * 397;
        }
    }
}
