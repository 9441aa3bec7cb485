/*
 * Writes a header and the collated creature data through the given Writer, compresses the written
 * bytes with MiniZ into the destination list, and stores the status plus an MD5 of the compressed
 * bytes in slot 0 of the result array. The managed collated data reaches this unmanaged job struct
 * through a GCHandle allocated in Create and released in Execute once serialization is done.
 */
using static BrSerialize;
using System.Runtime.InteropServices;
using Bounce.Unmanaged;
using NetMiniZ;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Bounce.ManagedCollections;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

/// <summary>
/// Serialize (and compress) non-unique creatures job. 
/// </summary>
public struct SerializeNonUniqueCreaturesJobV1 : IJob
{
    private Writer _writer;
    private NativeList<byte> _compressedData;
    private NativeArray<byte> _compressTmp;
    private NativeArray<CompressStatusAndMd5HashPair> _result;

    // hack to avoid copying a struct of AssetRefs to the job. 
    private GCHandle _collatedCreatureDataHandle;
    /// <summary>
    /// Only a handle to the managed collated data is stored, so the job struct itself holds no
    /// managed reference; the object stays reachable until Execute frees the handle.
    /// </summary>
    public static SerializeNonUniqueCreaturesJobV1 Create(Writer writer, NativeList<byte> dst, NativeArray<CompressStatusAndMd5HashPair> result, NativeArray<byte> compressTmp, CollatedCreatureDataV1 collatedCreatureData)
    {        
        return new SerializeNonUniqueCreaturesJobV1()
        {
            _writer = writer,
            _compressedData = dst,
            _result = result,
            _compressTmp = compressTmp,
            _collatedCreatureDataHandle = GCHandle.Alloc(collatedCreatureData)
        };
    }

    public void Execute()
    {        
        CollatedCreatureDataV1 collatedCreatureData = (CollatedCreatureDataV1)(_collatedCreatureDataHandle.Target);
        CreatureManager.SerializeHeader(_writer);
        CreatureSerializationV1.SerializeCollated(_writer, collatedCreatureData);
        // The collated data is not needed past this point, since compression reads only the
        // writer's bytes.
        _collatedCreatureDataHandle.Free();

        // then actually compress it
        var writerNativeData = (NativeArray<byte>)_writer.GetInternalData();
        var r = MiniZ.Compress(ref writerNativeData, _compressedData, 8, ref _compressTmp);
        if (r.Status != MiniZ.CompressResult.OK)
        {
            // On failure the hash is an empty MD5; the upload state machine reads the hash only
            // after seeing an OK status.
            _result[0] = new CompressStatusAndMd5HashPair(r.Status, new MD5());
            return;
        }

        // The hash covers the compressed bytes, which are what gets uploaded and written to disk.
        MD5 md5Hash = Hash((NativeArray<byte>)_compressedData);
        _result[0] = new CompressStatusAndMd5HashPair(r.Status, md5Hash);
    }

    /// <summary>
    /// Hashes straight into the bytes of a local MD5 value through a pointer, then returns that
    /// value.
    /// </summary>
    static unsafe MD5 Hash(NativeArray<byte> data)
    {
        MD5 result = default;
        MD5* d = &result;

        byte* p = (byte*)NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(data);

        PicoHash.MD5.Hash((byte*)d, p, data.Length);
        return result;
    }

}
