// Stand-in for Unity.Entities.BlobString (Entities package): real; a blob array of UTF-16 chars (no terminator), the layout that Bounce.BlobAssets.BrBlobString reads.
namespace Unity.Entities
{
    [MayOnlyLiveInBlobStorage]
    public unsafe struct BlobString
    {
        internal BlobArray<char> Data;

        public int Length => Data.Length;

        public override string ToString()
        {
            return new string((char*)Data.GetUnsafePtr(), 0, Data.Length);
        }
    }
}
