// Stand-in for Unity.Collections.NativeMultiHashMap<TKey, TValue> (Unity.Collections): a real hash map in native memory (HashMapData) holding any number of values per key; copies of the struct share it.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Unity.Collections
{
    public unsafe struct NativeMultiHashMap<TKey, TValue> : IDisposable, IEnumerable<KeyValue<TKey, TValue>>
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        [NativeDisableUnsafePtrRestriction]
        internal HashMapData* m_Buffer;

        public NativeMultiHashMap(int capacity, Allocator allocator)
        {
            m_Buffer = HashMapData<TKey, TValue>.Create(capacity, allocator);
        }

        public bool IsCreated => m_Buffer != null;

        public bool IsEmpty => !IsCreated || m_Buffer->Count == 0;

        public int Count() => m_Buffer->Count;

        public int Capacity
        {
            get => m_Buffer->Capacity;
            set => HashMapData<TKey, TValue>.Reallocate(m_Buffer, value);
        }

        public void Add(TKey key, TValue item) => HashMapData<TKey, TValue>.TryAdd(m_Buffer, key, item, true);

        // Removes every value of the key and returns how many there were.
        public int Remove(TKey key) => HashMapData<TKey, TValue>.Remove(m_Buffer, key);

        public bool ContainsKey(TKey key) => HashMapData<TKey, TValue>.Find(m_Buffer, key) >= 0;

        public int CountValuesForKey(TKey key)
        {
            int count = 0;
            for (var i = HashMapData<TKey, TValue>.Find(m_Buffer, key); i >= 0; i = HashMapData<TKey, TValue>.FindNext(m_Buffer, key, i))
                count++;
            return count;
        }

        // The newest value of the key comes first.
        public bool TryGetFirstValue(TKey key, out TValue item, out NativeMultiHashMapIterator<TKey> it)
        {
            it = new NativeMultiHashMapIterator<TKey> { key = key, EntryIndex = HashMapData<TKey, TValue>.Find(m_Buffer, key) };
            if (it.EntryIndex < 0)
            {
                item = default;
                return false;
            }
            item = HashMapData<TKey, TValue>.ValueAt(m_Buffer, it.EntryIndex);
            return true;
        }

        public bool TryGetNextValue(out TValue item, ref NativeMultiHashMapIterator<TKey> it)
        {
            if (it.EntryIndex >= 0)
                it.EntryIndex = HashMapData<TKey, TValue>.FindNext(m_Buffer, it.key, it.EntryIndex);
            if (it.EntryIndex < 0)
            {
                item = default;
                return false;
            }
            item = HashMapData<TKey, TValue>.ValueAt(m_Buffer, it.EntryIndex);
            return true;
        }

        public void Clear() => HashMapData<TKey, TValue>.Clear(m_Buffer);

        // One key per value, so a key with three values is in the array three times.
        public NativeArray<TKey> GetKeyArray(Allocator allocator) => HashMapData<TKey, TValue>.GetKeyArray(m_Buffer, allocator);

        public NativeArray<TValue> GetValueArray(Allocator allocator) => HashMapData<TKey, TValue>.GetValueArray(m_Buffer, allocator);

        public NativeKeyValueArrays<TKey, TValue> GetKeyValueArrays(Allocator allocator) => HashMapData<TKey, TValue>.GetKeyValueArrays(m_Buffer, allocator);

        public void Dispose()
        {
            if (m_Buffer == null)
                throw new ObjectDisposedException("The NativeMultiHashMap is already disposed.");
            HashMapData<TKey, TValue>.Dispose(m_Buffer);
            m_Buffer = null;
        }

        // Jobs run when they are scheduled, so by now nothing uses the memory any more.
        public JobHandle Dispose(JobHandle inputDeps)
        {
            inputDeps.Complete();
            Dispose();
            return default;
        }

        public Enumerator GetValuesForKey(TKey key) => new Enumerator { m_Buffer = m_Buffer, m_Key = key, m_Index = -1, m_Started = false };

        public struct Enumerator : IEnumerator<TValue>
        {
            internal HashMapData* m_Buffer;
            internal TKey m_Key;
            internal int m_Index;
            internal bool m_Started;

            public bool MoveNext()
            {
                if (!m_Started)
                {
                    m_Started = true;
                    m_Index = HashMapData<TKey, TValue>.Find(m_Buffer, m_Key);
                }
                else if (m_Index >= 0)
                {
                    m_Index = HashMapData<TKey, TValue>.FindNext(m_Buffer, m_Key, m_Index);
                }
                return m_Index >= 0;
            }

            public void Reset()
            {
                m_Started = false;
                m_Index = -1;
            }

            public TValue Current => HashMapData<TKey, TValue>.ValueAt(m_Buffer, m_Index);

            object IEnumerator.Current => Current;

            public Enumerator GetEnumerator() => this;

            public void Dispose()
            {
            }
        }

        public NativeHashMap<TKey, TValue>.Enumerator GetEnumerator() =>
            new NativeHashMap<TKey, TValue>.Enumerator { m_Buffer = m_Buffer, m_Index = -1 };

        IEnumerator<KeyValue<TKey, TValue>> IEnumerable<KeyValue<TKey, TValue>>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
