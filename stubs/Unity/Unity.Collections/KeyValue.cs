// Stand-in for Unity.Collections.KeyValue<TKey, TValue> (Unity.Collections): one entry of a native hash map, read in place; Value is a ref into the map's memory.
using System;
using Unity.Collections.LowLevel.Unsafe;

namespace Unity.Collections
{
    public unsafe struct KeyValue<TKey, TValue>
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        internal HashMapData* m_Buffer;
        internal int m_Index;

        public TKey Key => HashMapData<TKey, TValue>.KeyAt(m_Buffer, m_Index);

        public ref TValue Value => ref HashMapData<TKey, TValue>.ValueAt(m_Buffer, m_Index);
    }
}
