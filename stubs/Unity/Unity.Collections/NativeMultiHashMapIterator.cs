// Stand-in for Unity.Collections.NativeMultiHashMapIterator<TKey> (Unity.Collections): where a walk over one key's values in a multi hash map stands.
using System;

namespace Unity.Collections
{
    public struct NativeMultiHashMapIterator<TKey> where TKey : struct
    {
        internal TKey key;
        internal int EntryIndex;

        public int GetEntryIndex() => EntryIndex;
    }
}
