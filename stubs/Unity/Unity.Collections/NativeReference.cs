// Stand-in for Unity.Collections.NativeReference<T> (Unity.Collections): one value in real native memory; copies of the struct share it, Dispose frees it.
using System;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Unity.Collections
{
    public unsafe struct NativeReference<T> : IDisposable where T : unmanaged
    {
        [NativeDisableUnsafePtrRestriction]
        internal void* m_Data;
        internal Allocator m_AllocatorLabel;

        public NativeReference(Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            m_Data = UnsafeUtility.Malloc(sizeof(T), UnsafeUtility.AlignOf<T>(), allocator);
            m_AllocatorLabel = allocator;
            if (options == NativeArrayOptions.ClearMemory)
                UnsafeUtility.MemClear(m_Data, sizeof(T));
        }

        public NativeReference(T value, Allocator allocator) : this(allocator, NativeArrayOptions.UninitializedMemory)
        {
            *(T*)m_Data = value;
        }

        public bool IsCreated => m_Data != null;

        public T Value
        {
            get => *(T*)m_Data;
            set => *(T*)m_Data = value;
        }

        public void Dispose()
        {
            if (m_Data == null)
                throw new ObjectDisposedException("The NativeReference is already disposed.");
            UnsafeUtility.Free(m_Data, m_AllocatorLabel);
            m_Data = null;
        }

        // Jobs run when they are scheduled, so by now nothing uses the memory any more.
        public JobHandle Dispose(JobHandle inputDeps)
        {
            inputDeps.Complete();
            Dispose();
            return default;
        }
    }
}
