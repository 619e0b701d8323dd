using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Utils.GameData
{
    /// <summary>
    ///     A bikey is a public key used to verify signatures.
    /// </summary>
    /// <remarks>
    ///     For more information about Bisign, see http://community.bistudio.com/wiki/Bisign_Plugin.
    /// </remarks>
    public class BiKey : IEquatable<BiKey>
    {
        /// <summary>
        /// Name of the public key.
        /// </summary>
        [NotNull]
        public string KeyName { get; private set; }

        /// <summary>
        /// Public key's 0x104 bytes, starting with 06 02 00 00 00 24 00 00 52 53 41 31 default magic byte sequence.
        /// </summary>
        [NotNull]
        public byte[] PublicKey { get; private set; }

        /// <param name="keyName">Name of public key.</param>
        /// <param name="publicKeyData">Public key's 0x104 bytes, starting with 06 02 00 00 00 24 00 00 52 53 41 31 default magic byte sequence.</param>
        public BiKey(string keyName, byte[] publicKeyData)
        {
            // Both arguments must be non-null; the key bytes are kept as given, with no length or
            // content check.
            if (keyName == null) throw new ArgumentNullException("keyName");
            if (publicKeyData == null) throw new ArgumentNullException("publicKeyData");

            KeyName = keyName;
            PublicKey = publicKeyData;
        }

        /// <param name="stream"></param>
        /// <returns>Public key resource constructed. It is not verified whether the key data read is processable.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="stream"/></exception>
        /// <exception cref="InvalidOperationException">Public key length exceeded the limit.</exception>
        public static BiKey FromStream([NotNull] Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");

            var keyNameBuilder = new StringBuilder();
            // Disposing the reader also closes the caller's stream.
            using (var br = new BinaryReader(stream))
            {
                // PeekChar returns -1 at end of stream, so the name ends at the first zero byte or
                // at the end of the data.
                while (br.PeekChar() > 0)
                {
                    keyNameBuilder.Append((char)br.ReadByte());
                }
                br.ReadByte(); // Skip NULL byte
                var nLength = (int)br.ReadUInt32();
                // A stored length of 0x80000000 or more turns negative in the int cast, so both
                // the negative and the too-large cases are rejected here.
                if (nLength < 0 || nLength >= 0x8000) throw new InvalidOperationException("Public key length exceeded the limit.");
                // ReadBytes returns fewer bytes without throwing if the stream ends early.
                var publicKeyData = br.ReadBytes(nLength);
                return new BiKey(keyNameBuilder.ToString(), publicKeyData);
            }
        }

        public bool Equals([CanBeNull] BiKey other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Names compare with invariant culture rules, and key bytes compare element by
            // element.
            return string.Equals(KeyName, other.KeyName, StringComparison.InvariantCulture) && PublicKey.SequenceEqual(other.PublicKey);
        }

        public override bool Equals([CanBeNull] object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((BiKey) obj);
        }

        public override int GetHashCode()
        {
            // Only the name is hashed, so keys with the same name but different data collide,
            // while equal keys still hash alike.
            return StringComparer.InvariantCulture.GetHashCode(KeyName)*397;
        }
    }
}
