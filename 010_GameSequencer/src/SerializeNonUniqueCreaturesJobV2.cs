/*
 * Runs as a Unity job that writes the creature header and collated creature data into a Writer,
 * then compresses the written bytes into a native list. It reports the compression status, with an
 * MD5 of the compressed output, in the first slot of a result array. The collated data is a
 * managed object and reaches the job through a GCHandle that Create allocates and Execute frees.
 */
using System.Runtime.InteropServices;
using static BrSerialize;
using NetMiniZ;
using Bounce.Unmanaged;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

public struct SerializeNonUniqueCreaturesJobV2 : IJob
{
  private Writer _writer;
  private NativeList<byte> _compressedData;
  private NativeArray<byte> _compressTmp;
  private NativeArray<CompressStatusAndMd5HashPair> _result;
  /// <summary>
  /// Holds the managed collated data for the job; it is freed in Execute, so each job made by
  /// Create should run exactly once.
  /// </summary>
  private GCHandle _collatedCreatureDataHandle;

  public static SerializeNonUniqueCreaturesJobV2 Create(
    Writer writer,
    NativeList<byte> dst,
    NativeArray<CompressStatusAndMd5HashPair> result,
    NativeArray<byte> compressTmp,
    CollatedCreatureDataV2 collatedCreatureData)
  {
    return new SerializeNonUniqueCreaturesJobV2
    {
      _writer                  = writer,
      _compressedData          = dst,
      _result                  = result,
      _compressTmp             = compressTmp,
      _collatedCreatureDataHandle = GCHandle.Alloc(collatedCreatureData),
    };
  }

  public void Execute()
  {
    var collatedCreatureData = (CollatedCreatureDataV2)_collatedCreatureDataHandle.Target;

    CreatureManager.SerializeHeader(_writer);
    CreatureSerializationV2.SerializeCollated(_writer, collatedCreatureData);

    // The handle is freed as soon as serialization ends, since only the written bytes are needed
    // after this.
    _collatedCreatureDataHandle.Free();

    NativeArray<byte> internalData = _writer.GetInternalData();
    var res = MiniZ.Compress(ref internalData, _compressedData, 8, ref _compressTmp);

    if (res.Status != MiniZ.CompressResult.OK)
    {
      // On failure the hash is left default, so readers must check the status before using it.
      _result[0] = new CompressStatusAndMd5HashPair(res.Status, default);
      return;
    }

    MD5 hash = Hash(_compressedData);
    _result[0] = new CompressStatusAndMd5HashPair(res.Status, hash);
  }

  private static unsafe MD5 Hash(NativeArray<byte> data)
  {
    MD5         md5Hash    = default;
    MD5*        md5HashPtr = &md5Hash;
    byte*       ptr        = (byte*)data.GetUnsafeReadOnlyPtr();
    PicoHash.MD5.Hash((byte*)md5HashPtr, ptr, data.Length);

    return md5Hash;
  }
}
