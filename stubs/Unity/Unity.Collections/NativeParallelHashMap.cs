// Stand-in for Unity.Collections.NativeParallelHashMap<TKey, TValue> (Unity.Collections): a real hash map in native memory (HashMapData); copies of the struct share it.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Unity.Collections
{
    public unsafe struct NativeParallelHashMap<TKey, TValue> : IDisposable, IEnumerable<KeyValue<TKey, TValue>>
        where TKey : struct, IEquatable<TKey>
        where TValue : struct
    {
        [NativeDisableUnsafePtrRestriction]
        internal HashMapData* m_Buffer;

        public NativeParallelHashMap(int capacity, Allocator allocator)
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

        public TValue this[TKey key]
        {
            get
            {
                if (TryGetValue(key, out var value))
                    return value;
                throw new ArgumentException($"Key: {key} is not present in the NativeParallelHashMap.");
            }
            // readonly: the entries live in native memory, not in this struct, so the map can be set
            // through a readonly (using) variable, as the parts do.
            readonly set
            {
                var index = HashMapData<TKey, TValue>.Find(m_Buffer, key);
                if (index >= 0)
                    HashMapData<TKey, TValue>.ValueAt(m_Buffer, index) = value;
                else
                    HashMapData<TKey, TValue>.TryAdd(m_Buffer, key, value, false);
            }
        }

        public bool TryAdd(TKey key, TValue item) => HashMapData<TKey, TValue>.TryAdd(m_Buffer, key, item, false) >= 0;

        public void Add(TKey key, TValue item)
        {
            if (!TryAdd(key, item))
                throw new ArgumentException($"An item with the same key has already been added: {key}");
        }

        public bool Remove(TKey key) => HashMapData<TKey, TValue>.Remove(m_Buffer, key) > 0;

        public bool TryGetValue(TKey key, out TValue item)
        {
            var index = HashMapData<TKey, TValue>.Find(m_Buffer, key);
            if (index < 0)
            {
                item = default;
                return false;
            }
            item = HashMapData<TKey, TValue>.ValueAt(m_Buffer, index);
            return true;
        }

        public bool ContainsKey(TKey key) => HashMapData<TKey, TValue>.Find(m_Buffer, key) >= 0;

        public void Clear() => HashMapData<TKey, TValue>.Clear(m_Buffer);

        public NativeArray<TKey> GetKeyArray(Allocator allocator) => HashMapData<TKey, TValue>.GetKeyArray(m_Buffer, allocator);

        public NativeArray<TValue> GetValueArray(Allocator allocator) => HashMapData<TKey, TValue>.GetValueArray(m_Buffer, allocator);

        public NativeKeyValueArrays<TKey, TValue> GetKeyValueArrays(Allocator allocator) => HashMapData<TKey, TValue>.GetKeyValueArrays(m_Buffer, allocator);

        public void Dispose()
        {
            if (m_Buffer == null)
                throw new ObjectDisposedException("The NativeParallelHashMap is already disposed.");
            HashMapData<TKey, TValue>.Dispose(m_Buffer);
            m_Buffer = null;
        }

        // Jobs run when they are scheduled, so by now nothing uses the memory any more.
        public JobHandle Dispose(JobHandle inputDeps)
        {
            inputDeps.Complete();
            Dispose();
            // Unlike Unity, which schedules a dispose job and returns its handle, this stub
            // disposes at once and always returns a default handle, so nothing can wait on the
            // disposal.
            return default;
        }

        public Enumerator GetEnumerator() => new Enumerator { m_Buffer = m_Buffer, m_Index = -1 };

        IEnumerator<KeyValue<TKey, TValue>> IEnumerable<KeyValue<TKey, TValue>>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct Enumerator : IEnumerator<KeyValue<TKey, TValue>>
        {
            internal HashMapData* m_Buffer;
            internal int m_Index;

            public bool MoveNext()
            {
                var next = HashMapData<TKey, TValue>.NextUsed(m_Buffer, m_Index);
                m_Index = next >= 0 ? next : m_Buffer->AllocatedIndex;
                return next >= 0;
            }

            public void Reset() => m_Index = -1;

            public KeyValue<TKey, TValue> Current => new KeyValue<TKey, TValue> { m_Buffer = m_Buffer, m_Index = m_Index };

            object IEnumerator.Current => Current;

            public void Dispose()
            {
            }
        }
    }
}
