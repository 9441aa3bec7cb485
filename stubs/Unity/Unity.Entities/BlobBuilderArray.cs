// Stand-in for Unity.Entities.BlobBuilderArray<T> (Entities package): real; the elements of an array under construction, in the builder's native memory.
using System.Runtime.CompilerServices;

namespace Unity.Entities
{
    public unsafe struct BlobBuilderArray<T> where T : struct
    {
        private void* m_data;
        private int m_length;

        internal BlobBuilderArray(void* data, int length)
        {
            m_data = data;
            m_length = length;
        }

        public int Length => m_length;

        public void* GetUnsafePtr() => m_data;

        public ref T this[int index] => ref Unsafe.AsRef<T>((byte*)m_data + (long)Unsafe.SizeOf<T>() * index);
    }
}
