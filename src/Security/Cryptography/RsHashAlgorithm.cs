using System;
using System.Security.Cryptography;

namespace Utils.Security.Cryptography
{
    /// <summary>
    /// The RS hash: for each byte, hash = hash * a + byte, then a = a * 378551, starting with
    /// a = 63689 and hash = 0, in unsigned 32-bit arithmetic that wraps. The result is the hash's 4
    /// bytes as BitConverter gives them.
    /// </summary>
    public class RsHashAlgorithm : HashAlgorithm
    {
        private const uint B = 378551;
        private uint _a;
        private uint _hash;

        public RsHashAlgorithm()
        {
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            _a = 63689;
            _hash = 0;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            unchecked
            {
                for (var i = ibStart; i < ibStart + cbSize; i++)
                {
                    _hash = _hash * _a + array[i];
                    _a = _a * B;
                }
            }
        }

        protected override byte[] HashFinal()
        {
            return BitConverter.GetBytes(_hash);
        }
    }
}
