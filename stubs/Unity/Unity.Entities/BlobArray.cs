// Stand-in for Unity.Entities.BlobArray<T> (Entities package): real; holds the offset from its own address to its elements and their count, so it reads correctly wherever the blob lies.
using System.Runtime.CompilerServices;

namespace Unity.Entities
{
    [MayOnlyLiveInBlobStorage]
    public unsafe struct BlobArray<T> where T : struct
    {
        internal int m_OffsetPtr;
        internal int m_Length;

        public int Length => m_Length;

        public void* GetUnsafePtr()
        {
            fixed (int* thisPtr = &m_OffsetPtr)
            {
                return (byte*)thisPtr + m_OffsetPtr;
            }
        }

        public ref T this[int index] => ref Unsafe.AsRef<T>((byte*)GetUnsafePtr() + (long)Unsafe.SizeOf<T>() * index);
    }
}
