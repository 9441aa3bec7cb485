// Stand-in for Unity.Collections.NativeParallelMultiHashMapIterator<TKey> (Unity.Collections): where a walk over one key's values in a multi hash map stands.
using System;

namespace Unity.Collections
{
    public struct NativeParallelMultiHashMapIterator<TKey> where TKey : struct
    {
        internal TKey key;
        internal int EntryIndex;

        public int GetEntryIndex() => EntryIndex;
    }
}
