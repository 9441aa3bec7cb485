using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Unity.Mathematics;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// A 16-byte unmanaged guid. The text form is the usual 8-4-4-4-12 hex layout of the same 16
    /// bytes, so ToString and TryParse round-trip.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct NGuid : IEquatable<NGuid>, IComparable<NGuid>
    {
        public static readonly NGuid Empty = default;

        public uint4 Data;

        public NGuid(uint4 data)
        {
            Data = data;
        }

        /// <summary>
        /// The guid's 16 bytes in its own byte order, as ToString writes them back.
        /// </summary>
        public NGuid(Guid guid)
        {
            Span<byte> bytes = stackalloc byte[16];
            guid.TryWriteBytes(bytes);
            Data = MemoryMarshal.Read<uint4>(bytes);
        }

        /// <summary>
        /// Text that is not a guid throws, as Guid's own parse does.
        /// </summary>
        public NGuid(string str)
            : this(Guid.Parse(str))
        {
        }

        /// <summary>
        /// The first 16 bytes, in memory order (as NativeHelpers.WriteUnmanagedIntoByteArray writes an NGuid).
        /// </summary>
        public NGuid(byte[] bytes)
        {
            Data = MemoryMarshal.Read<uint4>(bytes);
        }

        /// <summary>
        /// The 16 bytes in memory order, as the byte array constructor reads them.
        /// </summary>
        public byte[] ToArray()
        {
            var bytes = new byte[16];
            MemoryMarshal.Write(bytes, in Data);
            return bytes;
        }

        /// <summary>
        /// A new random guid from the system's random source; false when that source fails.
        /// </summary>
        public static unsafe bool TryGenerateNewGuid(out NGuid result)
        {
            result = default;
            fixed (uint4* data = &result.Data)
            {
                return RandomBytes.TryFill((byte*)data, sizeof(uint4));
            }
        }

        public bool Equals(NGuid other) => Data.Equals(other.Data);
        public override bool Equals(object obj) => obj is NGuid other && Equals(other);
        public override int GetHashCode() => Data.GetHashCode();
        public static bool operator ==(NGuid a, NGuid b) => a.Equals(b);
        public static bool operator !=(NGuid a, NGuid b) => !a.Equals(b);

        /// <summary>
        /// Orders by the four words of Data, x first, so equal guids compare 0.
        /// </summary>
        public int CompareTo(NGuid other)
        {
            var c = Data.x.CompareTo(other.Data.x);
            if (c != 0) return c;
            c = Data.y.CompareTo(other.Data.y);
            if (c != 0) return c;
            c = Data.z.CompareTo(other.Data.z);
            return c != 0 ? c : Data.w.CompareTo(other.Data.w);
        }

        public override string ToString()
        {
            Span<byte> bytes = stackalloc byte[16];
            MemoryMarshal.Write(bytes, in Data);
            return new Guid(bytes).ToString("D");
        }

        public static explicit operator Guid(NGuid nguid)
        {
            Span<byte> bytes = stackalloc byte[16];
            MemoryMarshal.Write(bytes, in nguid.Data);
            return new Guid(bytes);
        }

        /// <summary>
        /// Null or text that is not a guid gives false and a default NGuid.
        /// </summary>
        public static bool TryParse(string str, out NGuid result)
        {
            return TryParse(str.AsSpan(), out result);
        }

        /// <summary>
        /// One id standing for the pair: the MD5 digest of a's bytes followed by b's, so the same
        /// pair always gives the same id and (a, b) gives another id than (b, a).
        /// </summary>
        public static unsafe NGuid Merge(NGuid a, NGuid b)
        {
            uint4* pair = stackalloc uint4[2];
            pair[0] = a.Data;
            pair[1] = b.Data;
            uint4 digest;
            PicoHash.MD5.Hash((byte*)&digest, (byte*)pair, 2 * sizeof(uint4));
            return new NGuid(digest);
        }

        /// <summary>
        /// As ContentGuid's: null counts as a successful parse to the default id; anything else goes
        /// through TryParse.
        /// </summary>
        public static bool TryParseAcceptingNull(string str, out NGuid result)
        {
            if (str is null)
            {
                result = default;
                return true;
            }

            return TryParse(str, out result);
        }

        /// <summary>
        /// The four words of Data, x first, as 8 hex digits each (the form of a published board's
        /// address); anything else fails and gives the default.
        /// </summary>
        public static bool TryParseHexString(string str, out NGuid result)
        {
            result = default;
            if (str == null || str.Length != 32)
                return false;
            var words = new uint[4];
            for (var i = 0; i < 4; i++)
            {
                if (!uint.TryParse(str.AsSpan(i * 8, 8), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out words[i]))
                    return false;
            }
            result = new NGuid(new uint4(words[0], words[1], words[2], words[3]));
            return true;
        }

        public static bool TryParse(ReadOnlySpan<char> str, out NGuid result)
        {
            if (!Guid.TryParse(str, out var guid))
            {
                result = default;
                return false;
            }
            Span<byte> bytes = stackalloc byte[16];
            guid.TryWriteBytes(bytes);
            result = new NGuid(MemoryMarshal.Read<uint4>(bytes));
            return true;
        }
    }
}
