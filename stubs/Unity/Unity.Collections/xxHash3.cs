// Stand-in for Unity.Collections.xxHash3 (Unity.Collections package): real XXH3 128-bit hashing through System.IO.Hashing.
using System;
using System.IO.Hashing;
using Unity.Mathematics;

namespace Unity.Collections
{
    public static class xxHash3
    {
        /// <summary>
        /// The 128-bit hash of length bytes at input, low word first.
        /// </summary>
        public static unsafe uint4 Hash128(void* input, long length)
        {
            UInt128 hash = XxHash128.HashToUInt128(new ReadOnlySpan<byte>(input, checked((int)length)));
            ulong low = (ulong)hash;
            ulong high = (ulong)(hash >> 64);
            return new uint4((uint)low, (uint)(low >> 32), (uint)high, (uint)(high >> 32));
        }
    }
}
