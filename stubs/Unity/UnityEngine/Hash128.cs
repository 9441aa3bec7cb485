// Stand-in for UnityEngine.Hash128 (engine core): a 128-bit hash value kept as two words; equal when both words are.
using System;
using System.Security.Cryptography;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IEquatable<Hash128>
    {
        ulong u64_0;
        ulong u64_1;

        /// <summary>The MD5 of the bytes.</summary>
        internal static Hash128 OfBytes(ReadOnlySpan<byte> data)
        {
            Span<byte> md5 = stackalloc byte[16];
            MD5.HashData(data, md5);
            return new Hash128 { u64_0 = BitConverter.ToUInt64(md5), u64_1 = BitConverter.ToUInt64(md5.Slice(8)) };
        }

        public bool Equals(Hash128 other) => u64_0 == other.u64_0 && u64_1 == other.u64_1;
        public override bool Equals(object obj) => obj is Hash128 other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(u64_0, u64_1);
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
        public override string ToString() => $"{u64_0:x16}{u64_1:x16}";
    }
}
