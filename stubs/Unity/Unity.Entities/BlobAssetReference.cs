// Stand-in for Unity.Entities.BlobAssetReference<T> (Entities package): real; points at a blob that is one block of native memory (header, then the root value and everything under it).
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace Unity.Entities
{
    public unsafe struct BlobAssetReference<T> : IDisposable where T : struct
    {
        internal byte* m_Ptr;

        public bool IsCreated => m_Ptr != null;

        public ref T Value => ref Unsafe.AsRef<T>(m_Ptr);

        public void* GetUnsafePtr() => m_Ptr;

        internal BlobAssetHeader* Header => (BlobAssetHeader*)(m_Ptr - sizeof(BlobAssetHeader));

        public void Dispose()
        {
            if (m_Ptr == null)
                return;
            NativeMemory.AlignedFree(Header);
            m_Ptr = null;
        }

        /// <summary>
        /// Allocates one block for the header and length bytes of data; the data is zeroed.
        /// </summary>
        internal static BlobAssetReference<T> Allocate(long length, Allocator allocator)
        {
            var size = (nuint)(sizeof(BlobAssetHeader) + length);
            var block = (byte*)NativeMemory.AlignedAlloc(size, 16);
            NativeMemory.Clear(block, size);
            var header = (BlobAssetHeader*)block;
            header->Length = length;
            header->Allocator = allocator;
            return new BlobAssetReference<T> { m_Ptr = block + sizeof(BlobAssetHeader) };
        }
    }
}
