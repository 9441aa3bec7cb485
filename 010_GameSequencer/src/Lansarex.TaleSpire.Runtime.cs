/*
 * Keeps a zone's per-instance bounds, identifiers and transforms in GPU structured buffers and
 * dispatches culling compute kernels over them. SetBatches is the main entry point: it sizes the
 * buffers, uploads bounds and identifiers, copies each batch's matrices from the shared batch
 * renderer into the transform buffer at that batch's zone-wide offset, and builds a table of
 * workgroup records, each covering up to 64 instances of one batch. Cull binds the four buffers to
 * a kernel, whose id comes from InitComputeShader, and dispatches one thread group per record.
 * UpdateTransforms patches transform ranges between SetBatches calls. The shader property ids are
 * static state, filled in once by the first constructor.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using Unity.Mathematics;
using Bounce.Unmanaged;

/// <summary>
/// GPU buffers and compute shader dispatch used to cull all placeables
/// of a Zone in a single pass.
/// </summary>
public class ZoneGpuState : System.IDisposable
{
    /// <summary>
    /// Capacities grow in steps of this many elements; see CalcSizeWithOverflow.
    /// </summary>
    private const int BUFFER_SIZE_INCREMENTS = 64;
    /// <summary>
    /// A smaller required capacity only causes a reallocation once it is more than this many
    /// elements below the current one, so small shrinks reuse the buffers.
    /// </summary>
    private const int SHRINK_THRESHOLD = 256;
    private const int CULL_WORKGROUP_SIZE = 64; // MUST match GPUCulling.compute's numthreads attribute's X value.
    private const string TRANSFORM_BUFFER_NAME = "TS_Zone_TransformBuffer";
    /// <summary>
    /// Property ids are static and shared by every instance; they are resolved once in StaticSetup
    /// before any Cull can bind buffers.
    /// </summary>
    private static int _transformBufferPropertyId;
    public ComputeBuffer _transformBuffer;
    private const string IDENTIFIERS_BUFFER_NAME = "TS_Zone_Identifiers";
    private static int _IdentifiersBufferPropertyId;
    public ComputeBuffer _identifiersIdsBuffer;
    private const string BOUNDS_BUFFER_NAME = "TS_Zone_BoundsBuffer";
    private static int _boundsBufferPropertyId;
    public ComputeBuffer _boundsBuffer;
    private const string WORKGROUP_DATA_BUFFER_NAME = "TS_Zone_CullingWorkgroupData";
    private static int _cullingWorkgroupDataBufferPropertyId;
    
    private ComputeBuffer _cullingWorkgroupDataBuffer;
    /// <summary>
    /// CPU-side copy of the workgroup table, rebuilt on each SetBatches call and uploaded to
    /// _cullingWorkgroupDataBuffer; its length is the dispatch's thread group count.
    /// </summary>
    private Unity.Collections.NativeList<CullingWorkgroupData> _cullingWorkgroupData;

    private const string CULL_TILE_FUNC_NAME = "TS_Zone_CullTile";
    private const string CULL_TILE_AND_CUT_VOLUME_FUNC_NAME = "TS_Zone_CullTileAndCutVolume";
    private const string CULL_TILE_AND_CUT_VOLUME_AND_PICK_RAY_FUNC_NAME = "TS_Zone_CullTileAndCutVolumeAndPickRay";
    private const string CULL_TILE_AND_PICK_RAY_FUNC_NAME = "TS_Zone_CullTileAndPickRay";
    private const string CULL_TO_FACE_FUNC_NAME = "TS_Zone_CullToFace";
    private const string CULL_TILE_AND_PICK_RAY_IN_GM_MODE_FUNC_NAME = "TS_Zone_CullTileAndPickRayInGmMode";
    private const string CULL_TILE_AND_CUT_VOLUME_AND_PICK_RAY_IN_GM_MODE_FUNC_NAME = "TS_Zone_CullTileAndCutVolumeAndPickRayInGmMode";

    /// <summary>
    /// Loaded lazily from the camera controller singleton on the first InitComputeShader call;
    /// callers only ever receive clones of it.
    /// </summary>
    private static ComputeShader _computeShaderPrototype;
    /// <summary>
    /// Element count of the bounds, transform and identifier buffers; 0 until the first resize.
    /// </summary>
    private int Capacity
    {
        get;
        set;
    }

    /// <summary>
    /// Set on every SetBatches call, including the zero-instance case that returns before touching
    /// any buffer.
    /// </summary>
    public int MostRecentTotalInstanceCount
    {
        get;
        private set;
    }

    private const string CLEAR_INDIRECT_ARGS_FUNC_NAME = "TS_Zone_ClearInstanceArgs";

    private static bool _hasRunStaticSetup;

    private static SharedBatchRenderer SharedBatchRenderer;

    public ZoneGpuState()
    {
        if (!_hasRunStaticSetup)
        {
            StaticSetup();
        }
        // Persistent allocation; it must be freed through Dispose.
        _cullingWorkgroupData = new Unity.Collections.NativeList<CullingWorkgroupData>(16, Unity.Collections.Allocator.Persistent);
    }

    private static void StaticSetup()
    {
        _hasRunStaticSetup = true;
        _boundsBufferPropertyId = Shader.PropertyToID(BOUNDS_BUFFER_NAME);
        _transformBufferPropertyId = Shader.PropertyToID(TRANSFORM_BUFFER_NAME);
        _IdentifiersBufferPropertyId = Shader.PropertyToID(IDENTIFIERS_BUFFER_NAME);
        _cullingWorkgroupDataBufferPropertyId = Shader.PropertyToID(WORKGROUP_DATA_BUFFER_NAME);
    }

    /// <summary>
    /// Hands out a fresh instance of the shared compute shader, so buffers bound with SetBuffer on
    /// one caller's copy don't affect another's, plus the kernel index for each named entry point.
    /// </summary>
    public static void InitComputeShader(
        out ComputeShader computeShader
        , out int cullTileKernelId
        , out int cullTileAndCutVolumeKernelId
        , out int cullTileAndPickRayKernelId
        , out int cullTileAndCutVolumeAndPickRayKernelId
        , out int cullTileAndPickRayInGmModeKernelId
        , out int cullTileAndCutVolumeAndPickRayInGmModeKernelId
        , out int cullToFaceKernelId
        , out int clearKernelId
        )
    {
        if (_computeShaderPrototype == null)
        {
            _computeShaderPrototype = Bounce.Singletons.SimpleSingletonBehaviour<CameraController>.Instance.CullingComputeShader;
        }
        computeShader = UnityEngine.Object.Instantiate<ComputeShader>(_computeShaderPrototype);

        cullToFaceKernelId = computeShader.FindKernel(CULL_TO_FACE_FUNC_NAME);
        cullTileKernelId = computeShader.FindKernel(CULL_TILE_FUNC_NAME);
        cullTileAndCutVolumeKernelId = computeShader.FindKernel(CULL_TILE_AND_CUT_VOLUME_FUNC_NAME);
        cullTileAndPickRayKernelId = computeShader.FindKernel(CULL_TILE_AND_PICK_RAY_FUNC_NAME);
        cullTileAndCutVolumeAndPickRayKernelId = computeShader.FindKernel(CULL_TILE_AND_CUT_VOLUME_AND_PICK_RAY_FUNC_NAME);
        cullTileAndPickRayInGmModeKernelId = computeShader.FindKernel(CULL_TILE_AND_PICK_RAY_IN_GM_MODE_FUNC_NAME);
        cullTileAndCutVolumeAndPickRayInGmModeKernelId = computeShader.FindKernel(CULL_TILE_AND_CUT_VOLUME_AND_PICK_RAY_IN_GM_MODE_FUNC_NAME);
        clearKernelId = computeShader.FindKernel(CLEAR_INDIRECT_ARGS_FUNC_NAME);
    }

    public void Dispose()
    {
        _boundsBuffer?.Dispose();
        _transformBuffer?.Dispose();
        _identifiersIdsBuffer?.Dispose();
        _cullingWorkgroupDataBuffer?.Dispose();
        if (_cullingWorkgroupData.IsCreated)
        {
            _cullingWorkgroupData.Dispose();
            // Resetting to default makes IsCreated false, so a second Dispose skips the list.
            _cullingWorkgroupData = default;
        }
    }

    /// <summary>
    /// Update a small range of transforms at a time. To be used after placeable physics jobs.
    /// </summary>
    public void UpdateTransforms(Unity.Collections.NativeArray<Matrix4x4> transforms, int srcStartIndex, int dstStartIndex, int count)
    {
        // Requires a prior SetBatches with a nonzero instance count, since the transform buffer is
        // created there; the destination range must fit within Capacity.
        _transformBuffer.SetData(transforms, srcStartIndex, dstStartIndex, count);
    }

    /// <summary>
    /// Reallocation discards the old contents, so callers must re-upload all three buffers
    /// afterwards, as SetBatches does.
    /// </summary>
    private unsafe void ResizeZoneDataBuffers(int newLength)
    {
        int newCapacity = CalcSizeWithOverflow(
            newLength
            );

        // Example with Capacity 1024: a new size of 832 is kept (at least 768), 704 reallocates
        // smaller, and 1088 reallocates larger.
        if (newCapacity <= Capacity && newCapacity >= Capacity - SHRINK_THRESHOLD)
        {
            return;
        }
        Capacity = newCapacity;

        _boundsBuffer?.Dispose();
        _transformBuffer?.Dispose();
        _identifiersIdsBuffer?.Dispose();

        _boundsBuffer = new(newCapacity, sizeof(Bounds), ComputeBufferType.Structured);
        _transformBuffer = new(newCapacity, sizeof(float4x4), ComputeBufferType.Structured);
        _identifiersIdsBuffer = new(newCapacity, sizeof(DataModel.PlaceableGpuIdentifier), ComputeBufferType.Structured);
    }

    /// <summary>
    /// Expects batches listed in ascending ZoneWideDataOffset order, and bounds and identifiers
    /// already laid out in that same zone-wide order for totalInstanceCount elements.
    /// </summary>
    public unsafe void SetBatches(
        Unity.Collections.NativeList<int> tsBatchesIndicesOrderedByZoneWideData
        , Unity.Collections.NativeList<DataModel.TsBatchInfo> batches
        , SharedBatchRendererAdapter brg //One single BRG scene with ALL Batches from ALL zones with meshes that are the same.
        , Unity.Collections.NativeArray<Bounds> bounds
        , Unity.Collections.NativeArray<DataModel.PlaceableGpuIdentifier> identifiers
        , int totalInstanceCount
        )
    {
        MostRecentTotalInstanceCount = totalInstanceCount;
        // With no instances the buffers and workgroup table keep their previous contents.
        if (totalInstanceCount == 0)
        {
            return;
        }

        int totalNumOrderedBatches = tsBatchesIndicesOrderedByZoneWideData.Length;

        ResizeZoneDataBuffers(totalInstanceCount);

        _boundsBuffer.SetData(bounds, 0, 0, totalInstanceCount);
        _identifiersIdsBuffer.SetData(identifiers, 0, 0, totalInstanceCount);

        // Each batch's transforms are stitched from its Unity sub-batches, written back to back
        // starting at the batch's ZoneWideDataOffset, so they line up with the bounds and
        // identifiers at the same indices.
        for (int orderedIndex = 0; orderedIndex < totalNumOrderedBatches; orderedIndex++)
        {
            int indexInTsBatches = tsBatchesIndicesOrderedByZoneWideData[orderedIndex];
            ref DataModel.TsBatchInfo tsBatch = ref batches.ElementRef(indexInTsBatches);

            int ssboStartPtr = tsBatch.ZoneWideDataOffset;
            int runningTotalWritten = 0;
            int totalUnityBatches = tsBatch.UnityBatchLength;
            if (tsBatch.InstanceCount == 0)
            {
                //No instances in this batch.
                continue;
            }

            for (int i = 0; i < totalUnityBatches; i++)
            {
                ushort unityBatchId = tsBatch.GetUnityBatchId(i);
                var matrices = brg.GetBatchMatrices(unityBatchId);
                int idsInBatchCount = matrices.Length;
                _transformBuffer.SetData(matrices, 0, ssboStartPtr, idsInBatchCount);
                ssboStartPtr += idsInBatchCount;
                runningTotalWritten += idsInBatchCount;
            }
        }

        // Builds the workgroup table: every batch gets full groups of 64 plus one partial group,
        // and a group never mixes instances from two batches.
        _cullingWorkgroupData.Clear();
        // ssboOffset counts thread slots padded to 64 per group, while workgroupOffset counts real
        // instances; their difference is the padding inserted so far.
        uint ssboOffset = 0;
        uint workgroupOffset = 0;
        for (int orderedIndex = 0; orderedIndex < totalNumOrderedBatches; orderedIndex++)
        {
            int indexInTsBatches = tsBatchesIndicesOrderedByZoneWideData[orderedIndex];

            ushort instanceCountInBatch = batches[indexInTsBatches].InstanceCount;
            int meshRendererIndex = batches[indexInTsBatches].MeshRendererIndex;

            if (instanceCountInBatch == 0)
            {
                continue;
            }

            // Example: 100 instances give one full group and a partial group of 36.
            int workgroupCount = instanceCountInBatch / CULL_WORKGROUP_SIZE;
            uint workgroupExtra = (uint)(instanceCountInBatch % CULL_WORKGROUP_SIZE);
            for (int i = 0; i < workgroupCount; i++)
            {
                // IdOffset is the padding before this group. Tracing a batch of 100 followed by a
                // batch of 10: the groups get 0, 0, then 28, and the third group's padded start
                // 2×64=128 minus 28 gives 100, the first real index of the second batch.
                uint id = ssboOffset - workgroupOffset;
                _cullingWorkgroupData.Add(new(CULL_WORKGROUP_SIZE, id, (uint)meshRendererIndex));
                ssboOffset += CULL_WORKGROUP_SIZE;
                workgroupOffset += CULL_WORKGROUP_SIZE;
            }

            if (workgroupExtra != 0)
            {
                uint id = ssboOffset - workgroupOffset;
                _cullingWorkgroupData.Add(new(workgroupExtra, id, (uint)meshRendererIndex));
                // The partial group still occupies 64 thread slots, so 64−36=28 padding slots are
                // added to the difference.
                ssboOffset += CULL_WORKGROUP_SIZE; //NB: Add 64 not workgroupExtra.
                workgroupOffset += workgroupExtra;
            }
        }

        // The buffer is sized exactly to the table and is only reallocated when the record count
        // changes.
        if (_cullingWorkgroupDataBuffer == null || _cullingWorkgroupDataBuffer.count != _cullingWorkgroupData.Length)
        {
            _cullingWorkgroupDataBuffer?.Dispose();
            _cullingWorkgroupDataBuffer = new ComputeBuffer(_cullingWorkgroupData.Length, sizeof(CullingWorkgroupData), ComputeBufferType.Structured);
        }
        _cullingWorkgroupDataBuffer?.SetData(_cullingWorkgroupData.AsArray());
    }

    public void Cull(int kernelId, ComputeShader compute)
    {
        // The transform buffer stays null until SetBatches has seen a nonzero instance count, so
        // culling is skipped before then.
        if(_transformBuffer == null)
        {
            return;
        }

        compute.SetBuffer(kernelId, _transformBufferPropertyId, _transformBuffer);
        compute.SetBuffer(kernelId, _boundsBufferPropertyId, _boundsBuffer);
        compute.SetBuffer(kernelId, _IdentifiersBufferPropertyId, _identifiersIdsBuffer);
        compute.SetBuffer(kernelId, _cullingWorkgroupDataBufferPropertyId, _cullingWorkgroupDataBuffer);
        // One thread group per workgroup record; each group handles CULL_WORKGROUP_SIZE threads,
        // of which the record's Count carry instances.
        compute.Dispatch(kernelId, _cullingWorkgroupData.Length, 1, 1);
    }

    //Search TAG: BUFFER_OVERALLOCATE
    private static int CalcSizeWithOverflow(int idCount)
    {
        //Rounds up past idCount to the next multiple of BUFFER_SIZE_INCREMENTS, to avoid frequent reallocations which are slow.
        return ((idCount / BUFFER_SIZE_INCREMENTS) + 1) * BUFFER_SIZE_INCREMENTS;
    }

    /// <summary>
    /// tempPlanesArr must hold the six frustum planes; the caller owns the returned array and frees
    /// it with the given allocator.
    /// </summary>
    public static unsafe Unity.Collections.NativeArray<Unity.Rendering.FrustumPlanes.PlanePacket4> GetPlanePacketsForCam(
        Camera cam
        , Plane[] tempPlanesArr
        , Unity.Collections.Allocator allocator
        )
    {
        UnityEngine.GeometryUtility.CalculateFrustumPlanes(cam, tempPlanesArr);
        // Pinning lets the six planes be wrapped as a NativeArray without copying; Allocator.None
        // means the wrapper owns nothing, and it is only valid inside this block, where
        // BuildSOAPlanePackets copies the planes into a new array.
        fixed (Plane* planesPtr = tempPlanesArr)
        {
            return Unity.Rendering.FrustumPlanes.BuildSOAPlanePackets(
                Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<Plane>(
                    planesPtr, 6, Unity.Collections.Allocator.None
                    )
                , allocator: allocator
                );
        }
    }
}

/// <summary>
/// Explicit 12-byte layout; sizeof(CullingWorkgroupData) is the compute buffer stride, so field
/// order and size must match the shader's struct.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = sizeof(uint) * 3)]
public readonly struct CullingWorkgroupData
{
    [FieldOffset(0)]
    public readonly uint Count; //Number of items to process in a workgroup/work-item
    [FieldOffset(sizeof(uint) * 1)]
    public readonly uint IdOffset; //Offset to start writing culled items to the result buffer.
    [FieldOffset(sizeof(uint) * 2)]
    public readonly uint MeshRendererIndex;
    public CullingWorkgroupData(uint count, uint idOffset, uint meshRendererIndex)
    {
        Count = count;
        IdOffset = idOffset;
        MeshRendererIndex = meshRendererIndex;
    }
}

//See "Indirect Drawing" : https://docs.unity3d.com/ScriptReference/Graphics.DrawMeshInstancedIndirect.html
[StructLayout(LayoutKind.Explicit, Size = sizeof(uint) * 5)]
public struct IndirectInstancingArgs
{
    /// <summary>
    /// Five tightly packed uints, 20 bytes, in the order of the arguments for an indexed indirect
    /// instanced draw.
    /// </summary>
    [FieldOffset(sizeof(uint) * 0)]
    public uint IndexCountPerInstance;
    [FieldOffset(sizeof(uint) * 1)]
    public uint InstanceCount;
    [FieldOffset(sizeof(uint) * 2)]
    public uint StartIndexLocation;
    [FieldOffset(sizeof(uint) * 3)]
    public uint BaseVertexLocaltion;
    [FieldOffset(sizeof(uint) * 4)]
    public uint StartInstanceLocation;

    /// <summary>
    /// Only the submesh's index count, index start and base vertex come from the mesh;
    /// InstanceCount and StartInstanceLocation start at zero.
    /// </summary>
    public static IndirectInstancingArgs Create(AssetMeshRenderer meshRenderer)
    {
        Mesh mesh = meshRenderer.Mesh;
        int subMeshIndex = meshRenderer.SubMeshIndex;
        return new IndirectInstancingArgs()
        {
            IndexCountPerInstance = mesh.GetIndexCount(subMeshIndex)
            , InstanceCount = 0
            , StartIndexLocation = mesh.GetIndexStart(subMeshIndex)
            , BaseVertexLocaltion = mesh.GetBaseVertex(subMeshIndex)
            , StartInstanceLocation = 0
        };
    }
}
