using System;
using BSR;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

/// <summary>
/// Keeps a packed TsAsset blob as plain bytes, so the engine's ordinary serialization stores it.
/// ReplaceData completes a builder into it; TryLoad copies the bytes back into native memory.
/// </summary>
[Serializable]
public class ClassicallySerializedAssetResources
{
    [SerializeField] private byte[] _data;
    [SerializeField] private uint _rootValueByte;

    public unsafe void ReplaceData(ref Builder<TsAsset.Packed> builder)
    {
        using var bytes = new NativeList<byte>(1024, Allocator.Temp);
        builder.CompleteRaw(bytes, out _, out _rootValueByte);
        _data = new byte[bytes.Length];
        fixed (byte* dst = _data)
            UnsafeUtility.MemCpy(dst, bytes.GetUnsafeReadOnlyPtr(), bytes.Length);
    }

    /// <summary>
    /// False when nothing was stored yet. The caller owns the returned root.
    /// </summary>
    public unsafe bool TryLoad(Allocator allocator, out Root<TsAsset.Packed> root)
    {
        if (_data == null || _data.Length == 0)
        {
            root = default;
            return false;
        }

        var bytes = new NativeArray<byte>(_data.Length, allocator, NativeArrayOptions.UninitializedMemory);
        fixed (byte* src = _data)
            UnsafeUtility.MemCpy(bytes.GetUnsafePtr(), src, _data.Length);
        root = new Root<TsAsset.Packed>(bytes, _rootValueByte);
        return true;
    }
}
