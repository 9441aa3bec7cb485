using System;
using Unity.Mathematics;

namespace BounceUnmanaged
{
    /// <summary>
    /// MD4 message digest (RFC 1320). The digest's four little-endian 32-bit words are returned as
    /// x, y, z, w, so x is the first four bytes of the digest.
    /// </summary>
    public static class MD4
    {
        public static uint4 Hash(byte[] data)
        {
            // Padding: a single 1 bit, zeros up to 56 bytes mod 64, then the bit length as 64-bit
            // little-endian.
            int paddedLength = ((data.Length + 8) / 64 + 1) * 64;
            var message = new byte[paddedLength];
            Array.Copy(data, message, data.Length);
            message[data.Length] = 0x80;
            ulong bitLength = (ulong)data.Length * 8;
            for (int i = 0; i < 8; i++)
                message[paddedLength - 8 + i] = (byte)(bitLength >> (8 * i));

            uint a = 0x67452301, b = 0xefcdab89, c = 0x98badcfe, d = 0x10325476;
            var x = new uint[16];
            for (int block = 0; block < paddedLength; block += 64)
            {
                for (int i = 0; i < 16; i++)
                    x[i] = BitConverter.ToUInt32(message, block + i * 4);

                uint aa = a, bb = b, cc = c, dd = d;

                // Round 1: F(x,y,z) = (x & y) | (~x & z).
                for (int i = 0; i < 16; i += 4)
                {
                    a = Rotl(a + F(b, c, d) + x[i], 3);
                    d = Rotl(d + F(a, b, c) + x[i + 1], 7);
                    c = Rotl(c + F(d, a, b) + x[i + 2], 11);
                    b = Rotl(b + F(c, d, a) + x[i + 3], 19);
                }

                // Round 2: G(x,y,z) = majority, words taken by column, constant sqrt(2).
                for (int i = 0; i < 4; i++)
                {
                    a = Rotl(a + G(b, c, d) + x[i] + 0x5a827999, 3);
                    d = Rotl(d + G(a, b, c) + x[i + 4] + 0x5a827999, 5);
                    c = Rotl(c + G(d, a, b) + x[i + 8] + 0x5a827999, 9);
                    b = Rotl(b + G(c, d, a) + x[i + 12] + 0x5a827999, 13);
                }

                // Round 3: H(x,y,z) = x ^ y ^ z, words in bit-reversed order, constant sqrt(3).
                foreach (int i in Round3Order)
                {
                    a = Rotl(a + H(b, c, d) + x[i] + 0x6ed9eba1, 3);
                    d = Rotl(d + H(a, b, c) + x[i + 8] + 0x6ed9eba1, 9);
                    c = Rotl(c + H(d, a, b) + x[i + 4] + 0x6ed9eba1, 11);
                    b = Rotl(b + H(c, d, a) + x[i + 12] + 0x6ed9eba1, 15);
                }

                a += aa;
                b += bb;
                c += cc;
                d += dd;
            }

            return new uint4(a, b, c, d);
        }

        private static readonly int[] Round3Order = { 0, 2, 1, 3 };

        private static uint F(uint x, uint y, uint z) => (x & y) | (~x & z);
        private static uint G(uint x, uint y, uint z) => (x & y) | (x & z) | (y & z);
        private static uint H(uint x, uint y, uint z) => x ^ y ^ z;
        private static uint Rotl(uint v, int s) => (v << s) | (v >> (32 - s));
    }
}
