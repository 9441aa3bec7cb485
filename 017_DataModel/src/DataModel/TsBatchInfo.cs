using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Bounce.Mathematics;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using Unity.Burst;
using Unity.Collections;
using Debug = System.Diagnostics.Debug;

namespace DataModel
{
    /** One instance of this struct is stored in the shared array for every tileset instance in the Zone */
    [StructLayout(LayoutKind.Explicit, Size = 64)]
    [DebuggerTypeProxy(typeof(TsBatchInfoDebugView))]
    public unsafe struct TsBatchInfo : ITsBatchInfo
    {
        /// <summary>
        /// Instances per batch; a tileset with more instances takes several batch ids.
        /// </summary>
        public const int TS_BATCH_SIZE = 500;
        /// <summary>
        /// 26 ushort ids fill the 52 bytes from offset 12 up to the 64 byte struct size.
        /// </summary>
        private const int MAX_BATCH_ARRAY_LENGTH = 26;
        private const int MAX_INSTANCE_COUNT = 13000;

#pragma warning disable 169, 414 // "The field is never used".  Aligned for memory alignment; struct size is handled by attribute StructLayout.
        [FieldOffset(0)] public ushort InstanceCount;

        [FieldOffset(2)] private ushort _batchArrLen; // Usually there is one batch entry but tilesets with more than 500 instances need multiple batches. This is the number of batch ids in use.
        
        [FieldOffset(4)] public int ZoneWideDataOffset; // Index of the associated block in the "Zone Wide Tile Set Data Buffer" in Zone.RenderedState. Should only be valid if UnityBatchArray[0] is valid

        [FieldOffset(8)] public int MeshRendererIndex; // Index of the associated block in the "Mesh Renderers Buffer" in Zone.RenderedState and "Mesh Renderer Collection" in Zone.PresentationState

        /* _batchArrLen tells us how long the array is; the array has a maximum length of 26. */
        [FieldOffset(000012)]
        private uint _batchArrData0;
        [FieldOffset(000016)]
        private ulong _batchArrData1;
        [FieldOffset(000024)]
        private ulong _batchArrData2;
        [FieldOffset(000032)]
        private ulong _batchArrData3;
        [FieldOffset(000040)]
        private ulong _batchArrData4;
        [FieldOffset(000048)]
        private ulong _batchArrData5;
        [FieldOffset(000056)]
        private ulong _batchArrData6;
#pragma warning restore 169, 414

        public int UnityBatchLength => _batchArrLen;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort GetUnityBatchId(int index)
        {
            unsafe
            {
                // The batch fields are contiguous, so the ids are read as a ushort array starting
                // at _batchArrData0. Index is not range checked and must stay below 26.
                fixed (uint* ptr = &_batchArrData0)
                {
                    return *((ushort*) ptr + index);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private unsafe void UnsafeSetUnityBatchId(int index, ushort value)
        {
            fixed (uint* ptr = &_batchArrData0)
            {
                *((ushort*) ptr + index) = value;
            }
        }

        public void ClearUnityBatches()
        {
            _batchArrLen = 0;
        }

        [BurstDiscard]
        public void SetUnityBatch(int index, ushort unityBatchId)
        {
            UnsafeSetUnityBatchId(index, unityBatchId);
        }

        /// <summary> Sets length, does nothing else.</summary>
        [BurstDiscard]
        public void ResetToSize(int size)
        {
            // Ids already stored beyond the old length are kept, not cleared.
            _batchArrLen = (ushort) size;
        }

        [BurstDiscard]
        public void UpdateUnityBatchId(int oldId, int newId)
        {
            // Convert.ToUInt16 throws on values outside 0..65535.
            ushort uOldId = Convert.ToUInt16(oldId);
            ushort uNewId = Convert.ToUInt16(newId);
            // Only the first matching id is replaced; an id not found throws.
            for (int i = 0; i < _batchArrLen; i++)
            {
                if (GetUnityBatchId(i) == uOldId)
                {
                    UnsafeSetUnityBatchId(i, uNewId);
                    return;
                }
            }

            throw new Exception($"Unity Batch Id {oldId} not found in TsBatchInfo: Contains "
                + string.Join(", ", ToArray()));
        }

        public ushort[] ToArray()
        {
            var res = new ushort[_batchArrLen];
            for (int i = 0; i < _batchArrLen; i++)
                res[i] = GetUnityBatchId(i);
            return res;
        }

        /// <summary> Convert the absolute number of assets in the zone to an index </summary>
        [BurstCompile]
        public static void CalcBatchedIndex(int assetCount, out int batchIndex, out int innerIndex)
        {
            // Example: an asset count of 1234 gives batch 2, inner index 234.
            batchIndex = assetCount / TS_BATCH_SIZE;
            innerIndex = assetCount % TS_BATCH_SIZE;
        }
        
        /// <summary>
        /// Example: 1001 assets need 3 batches; 0 assets need 0.
        /// </summary>
        public static int CalcRequiredBatchCount(int assetCount) => bmath.ceilToInt(assetCount / (float) TS_BATCH_SIZE);
    }


    [StructLayout(LayoutKind.Explicit, Size = 16)]
    [DebuggerTypeProxy(typeof(TsBatchInfoDebugView))]
    public unsafe struct TsSlabBatchInfo: ITsBatchInfo
    {
        public const int TS_BATCH_SIZE = 500;

        /// <summary>
        /// Points into a shared ushort array; that array must outlive this struct and stay where it
        /// is.
        /// </summary>
        [FieldOffset(0000000)] private ushort* _batchArrData;
        
        [FieldOffset(000008)] public readonly int MeshRendererIndex;
        [FieldOffset(000012)] private readonly int _batchArrLen; // Usually there is one batch entry but tilesets with more than 500 instances need multiple batches. This is the number of batch ids in use.

        public int UnityBatchLength => _batchArrLen;

        public TsSlabBatchInfo(NativeArray<ushort> sharedBatchArrayData, int batchArrayLen, int sharedDataOffset, int meshRendererIndex)
        {
            MeshRendererIndex = meshRendererIndex;
            _batchArrData = sharedBatchArrayData.UnsafeElementPtr(sharedDataOffset);
            // The length goes through ushort, so lengths above 65535 wrap.
            _batchArrLen = unchecked((ushort)batchArrayLen);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ushort GetUnityBatchId(int index) => _batchArrData[index];

        [BurstDiscard]
        public void SetUnityBatch(int index, ushort unityBatchId)
        {
            _batchArrData[index] = unityBatchId;
        }

        public static int CalcBatchedLength(int assetCount) => bmath.ceilToInt(assetCount / (float) TS_BATCH_SIZE);
    }

    /// <summary>
    /// Shown by the debugger in place of TsBatchInfo, listing only the batch ids in use.
    /// </summary>
    public class TsBatchInfoDebugView
    {
        private TsBatchInfo _batchInfo;

        public ushort[] Items => _batchInfo.ToArray();
        public ushort InstanceCount => _batchInfo.InstanceCount; 
        public int ZoneWideDataOffset => _batchInfo.ZoneWideDataOffset;
        public int MeshRendererIndex => _batchInfo.MeshRendererIndex;
        
        private TsBatchInfoDebugView(TsBatchInfo batchInfo)
        {
            _batchInfo = batchInfo;
        }
    }

}
