using System;
using System.Runtime.InteropServices;
using Unity.Mathematics;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// A 16-byte MD5 digest held as a value. The default value means "no hash". Text form is the
    /// 32 lowercase hex characters of the bytes in order, as TryParse reads it back.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public unsafe struct MD5 : IEquatable<MD5>
    {
        public fixed byte Bytes[16];

        /// <summary>
        /// The digest from its 16 bytes seen as a uint4, as NGuid holds its own; the backend sends a
        /// checksum as an NGuid, and this carries it over byte for byte.
        /// </summary>
        public MD5(uint4 data)
        {
            fixed (byte* b = Bytes)
                *(uint4*)b = data;
        }

        /// <summary>
        /// The 16 bytes seen as a uint4, as NGuid.Data.
        /// </summary>
        public uint4 Data
        {
            get
            {
                fixed (byte* b = Bytes)
                    return *(uint4*)b;
            }
        }

        /// <summary>
        /// A copy of the 16 bytes in order.
        /// </summary>
        public byte[] ToArray()
        {
            var arr = new byte[16];
            for (int i = 0; i < 16; i++)
                arr[i] = Bytes[i];
            return arr;
        }

        public bool Equals(MD5 other)
        {
            for (int i = 0; i < 16; i++)
            {
                if (Bytes[i] != other.Bytes[i])
                    return false;
            }
            return true;
        }

        public override bool Equals(object obj) => obj is MD5 other && Equals(other);

        public override int GetHashCode()
        {
            fixed (byte* b = Bytes)
                return ((long*)b)[0].GetHashCode() ^ ((long*)b)[1].GetHashCode();
        }

        public static bool operator ==(MD5 a, MD5 b) => a.Equals(b);
        public static bool operator !=(MD5 a, MD5 b) => !a.Equals(b);

        public override string ToString()
        {
            var chars = new char[32];
            for (int i = 0; i < 16; i++)
            {
                chars[i * 2] = "0123456789abcdef"[Bytes[i] >> 4];
                chars[i * 2 + 1] = "0123456789abcdef"[Bytes[i] & 0xF];
            }
            return new string(chars);
        }

        /// <summary>
        /// Exactly 32 hex characters, either case; anything else fails and gives the default.
        /// </summary>
        public static bool TryParse(ReadOnlySpan<char> src, out MD5 result)
        {
            result = default;
            if (src.Length != 32)
                return false;
            for (int i = 0; i < 16; i++)
            {
                int hi = HexValue(src[i * 2]);
                int lo = HexValue(src[i * 2 + 1]);
                if (hi < 0 || lo < 0)
                {
                    result = default;
                    return false;
                }
                result.Bytes[i] = (byte)((hi << 4) | lo);
            }
            return true;
        }

        private static int HexValue(char c)
        {
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            return -1;
        }
    }
}
