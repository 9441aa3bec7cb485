// Stand-in for Unity.Collections.NativeParallelHashSet<T> (Unity.Collections): a real hash set in native memory (HashMapData with no values); copies of the struct share it.
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Unity.Collections
{
    public unsafe struct NativeParallelHashSet<T> : IDisposable, IEnumerable<T>
        where T : unmanaged, IEquatable<T>
    {
        [NativeDisableUnsafePtrRestriction]
        internal HashMapData* m_Buffer;

        public NativeParallelHashSet(int capacity, Allocator allocator)
        {
            m_Buffer = HashMapData<T, byte>.Create(capacity, allocator);
        }

        public bool IsCreated => m_Buffer != null;

        public bool IsEmpty => !IsCreated || m_Buffer->Count == 0;

        public int Count() => m_Buffer->Count;

        public int Capacity
        {
            get => m_Buffer->Capacity;
            set => HashMapData<T, byte>.Reallocate(m_Buffer, value);
        }

        // False when the item was in the set already.
        public bool Add(T item) => HashMapData<T, byte>.TryAdd(m_Buffer, item, 0, false) >= 0;

        public bool Remove(T item) => HashMapData<T, byte>.Remove(m_Buffer, item) > 0;

        public bool Contains(T item) => HashMapData<T, byte>.Find(m_Buffer, item) >= 0;

        public void Clear() => HashMapData<T, byte>.Clear(m_Buffer);

        public NativeArray<T> ToNativeArray(Allocator allocator) => HashMapData<T, byte>.GetKeyArray(m_Buffer, allocator);

        public void Dispose()
        {
            if (m_Buffer == null)
                throw new ObjectDisposedException("The NativeParallelHashSet is already disposed.");
            HashMapData<T, byte>.Dispose(m_Buffer);
            m_Buffer = null;
        }

        // Jobs run when they are scheduled, so by now nothing uses the memory any more.
        public JobHandle Dispose(JobHandle inputDeps)
        {
            inputDeps.Complete();
            Dispose();
            // Unlike Unity, which schedules a dispose job and returns its handle, this stub
            // disposes at once and always returns a default handle.
            return default;
        }

        public Enumerator GetEnumerator() => new Enumerator { m_Buffer = m_Buffer, m_Index = -1 };

        IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public struct Enumerator : IEnumerator<T>
        {
            internal HashMapData* m_Buffer;
            internal int m_Index;

            public bool MoveNext()
            {
                var next = HashMapData<T, byte>.NextUsed(m_Buffer, m_Index);
                m_Index = next >= 0 ? next : m_Buffer->AllocatedIndex;
                return next >= 0;
            }

            public void Reset() => m_Index = -1;

            public T Current => HashMapData<T, byte>.KeyAt(m_Buffer, m_Index);

            object IEnumerator.Current => Current;

            public void Dispose()
            {
            }
        }
    }
}
