// Stand-in for Unity.Entities.BlobPtr<T> (Entities package): real; holds the offset from its own address to its value inside the blob.
using System.Runtime.CompilerServices;

namespace Unity.Entities
{
    [MayOnlyLiveInBlobStorage]
    public unsafe struct BlobPtr<T> where T : struct
    {
        internal int m_OffsetPtr;

        public void* GetUnsafePtr()
        {
            fixed (int* thisPtr = &m_OffsetPtr)
            {
                return (byte*)thisPtr + m_OffsetPtr;
            }
        }

        public ref T Value => ref Unsafe.AsRef<T>(GetUnsafePtr());
    }
}
