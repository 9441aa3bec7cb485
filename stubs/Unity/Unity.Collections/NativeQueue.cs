// Stand-in for Unity.Collections.NativeQueue<T> (Unity.Collections): a real first-in first-out ring buffer in native memory; copies of the struct share it.
using System;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Unity.Collections
{
    public unsafe struct NativeQueue<T> : IDisposable where T : unmanaged
    {
        internal struct Header
        {
            public T* Ptr;
            public int Head;
            public int Count;
            public int Capacity;
            public Allocator Allocator;
        }

        [NativeDisableUnsafePtrRestriction]
        internal Header* m_Data;

        public NativeQueue(Allocator allocator)
        {
            m_Data = (Header*)UnsafeUtility.Malloc(sizeof(Header), UnsafeUtility.AlignOf<Header>(), allocator);
            *m_Data = new Header { Allocator = allocator };
        }

        public bool IsCreated => m_Data != null;

        public int Count => m_Data->Count;

        public bool IsEmpty() => m_Data->Count == 0;

        public void Enqueue(T value)
        {
            var data = m_Data;
            if (data->Count == data->Capacity)
            {
                var capacity = Math.Max(data->Capacity * 2, 16);
                var ptr = (T*)UnsafeUtility.Malloc((long)capacity * sizeof(T), UnsafeUtility.AlignOf<T>(), data->Allocator);
                for (int i = 0; i < data->Count; i++)
                    ptr[i] = data->Ptr[(data->Head + i) % data->Capacity];
                if (data->Ptr != null)
                    UnsafeUtility.Free(data->Ptr, data->Allocator);
                data->Ptr = ptr;
                data->Head = 0;
                data->Capacity = capacity;
            }
            data->Ptr[(data->Head + data->Count) % data->Capacity] = value;
            data->Count++;
        }

        public bool TryDequeue(out T item)
        {
            var data = m_Data;
            if (data->Count == 0)
            {
                item = default;
                return false;
            }
            item = data->Ptr[data->Head];
            data->Head = (data->Head + 1) % data->Capacity;
            data->Count--;
            return true;
        }

        public T Dequeue()
        {
            if (!TryDequeue(out var item))
                throw new InvalidOperationException("Trying to dequeue from an empty queue");
            return item;
        }

        public void Clear()
        {
            m_Data->Head = 0;
            m_Data->Count = 0;
        }

        public void Dispose()
        {
            if (m_Data == null)
                throw new ObjectDisposedException("The NativeQueue is already disposed.");
            var allocator = m_Data->Allocator;
            if (m_Data->Ptr != null)
                UnsafeUtility.Free(m_Data->Ptr, allocator);
            UnsafeUtility.Free(m_Data, allocator);
            m_Data = null;
        }

        // Jobs run when they are scheduled, so by now nothing uses the memory any more.
        public JobHandle Dispose(JobHandle inputDeps)
        {
            inputDeps.Complete();
            Dispose();
            // Unlike Unity, which schedules a dispose job and returns its handle, this stub frees
            // the memory at once and always returns a default handle.
            return default;
        }
    }
}
