// Stand-in for Unity.Entities.BlobAssetHeader (Entities package): real; the block just before a blob's data, holding its length and how it was allocated.
using System.Runtime.InteropServices;
using Unity.Collections;

namespace Unity.Entities
{
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct BlobAssetHeader
    {
        public long Length;
        public Allocator Allocator;
    }
}
