using System;
using System.Security.Cryptography;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// Fills unmanaged memory from the system's cryptographic random source.
    /// </summary>
    public static class RandomBytes
    {
        /// <summary>
        /// False when the random source fails; the memory may then be partly written.
        /// </summary>
        public static unsafe bool TryFill(byte* data, int length)
        {
            try
            {
                RandomNumberGenerator.Fill(new Span<byte>(data, length));
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
