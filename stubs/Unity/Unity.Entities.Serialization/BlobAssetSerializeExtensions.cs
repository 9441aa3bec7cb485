// Stand-in for Unity.Entities.Serialization.BlobAssetSerializeExtensions (Entities package): real; writes a blob as its length then its bytes, and reads it back into a new block, byte for byte.
using Unity.Collections;

namespace Unity.Entities.Serialization
{
    public static unsafe class BlobAssetSerializeExtensions
    {
        public static void Write<T>(this BinaryWriter writer, BlobAssetReference<T> blob) where T : struct
        {
            var length = blob.Header->Length;
            writer.WriteBytes(&length, sizeof(long));
            writer.WriteBytes(blob.m_Ptr, (int)length);
        }

        public static BlobAssetReference<T> Read<T>(this BinaryReader reader) where T : struct
        {
            long length;
            reader.ReadBytes(&length, sizeof(long));
            var blob = BlobAssetReference<T>.Allocate(length, Allocator.Persistent);
            reader.ReadBytes(blob.m_Ptr, (int)length);
            return blob;
        }
    }
}
