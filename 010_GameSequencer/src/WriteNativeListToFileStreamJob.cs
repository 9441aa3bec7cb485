/*
 * Holds the inputs for a job that writes a byte list to a file: the bytes, the compression status
 * and hash result, and the target directory.
 */
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using System.Runtime.InteropServices;

public partial struct WriteNativeListToFileStreamJob : IJob
{
    [ReadOnly] private NativeList<byte> _data;
    [ReadOnly] private NativeArray<CompressStatusAndMd5HashPair> _hashResult;

    private GCHandle _fileDirHandle;

    public static WriteNativeListToFileStreamJob Create(NativeList<byte> data, NativeArray<CompressStatusAndMd5HashPair> hashResult, string fileDir)
    {
        return new WriteNativeListToFileStreamJob()
        {
            _data = data,
            _hashResult = hashResult,
            _fileDirHandle = GCHandle.Alloc(fileDir)
        };
    }
}
