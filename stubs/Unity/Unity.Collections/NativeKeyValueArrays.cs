// Stand-in for Unity.Collections.NativeKeyValueArrays<TKey, TValue> (Unity.Collections): two real native arrays of the keys and values of a hash map.
using System;

namespace Unity.Collections
{
    public struct NativeKeyValueArrays<TKey, TValue> : IDisposable
        where TKey : struct
        where TValue : struct
    {
        public NativeArray<TKey> Keys;
        public NativeArray<TValue> Values;

        public int Length => Keys.Length;

        public NativeKeyValueArrays(int length, Allocator allocator, NativeArrayOptions options)
        {
            Keys = new NativeArray<TKey>(length, allocator, options);
            Values = new NativeArray<TValue>(length, allocator, options);
        }

        public void Dispose()
        {
            Keys.Dispose();
            Values.Dispose();
        }
    }
}
