/*
 * Owns one BatchRendererGroup shared by several SharedBatchRendererAdapter instances and culls the
 * instances of all its batches in a Burst job. AddBatch and RemoveBatch keep three per-batch lists
 * (owning adapter, cull metadata, matrix pointer) index-aligned with the group's own batch
 * indices, and tell the owning adapter when a swap-back moves one of its batches. Adapters push
 * cull data that points into zone-wide bounds and hide-mask arrays. The culling callback turns the
 * culling planes into plane packets, schedules a Cull job after the previous cull job and any
 * dependency registered through SetDependency in the same frame, and returns that job's handle to
 * the group. A static flag can make the callback report zero visible instances for every batch
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Bounce.Unmanaged;
using DataModel;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Rendering;
using UnityEngine;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

[BurstCompile]
public class SharedBatchRenderer : IDisposable
{
    /// <summary>
    /// Shared by every instance; while false, CullingCallback schedules no job and reports every
    /// batch as having no visible instances.
    /// </summary>
    private static bool _shadowRenderingEnabled = true;
    private static readonly MarkAllCulledDelegate _markAllCulled;
    private static readonly CullWholeZoneMainThreadDelegate _cullWholeZoneMainThread;
    
    // Map a batchId as understood by the underlying BatchRendererGroup to one as used by the
    // caller. This allows both to use unique IDs for their own batches without needing to
    // treat them as sequential with out-of-order removal.
    //
    // batchId -> (adapter, adapterBatchId)
    private readonly List<BatchData> _batchMappings = new(32);

    private readonly BatchRendererGroup _batchRendererGroup;
    /// <summary>
    /// One entry per master batch index, filled with a default value by AddBatch until an adapter
    /// pushes real metadata.
    /// </summary>
    private NativeList<BatchCullData> _cullData;
    /// <summary>
    /// Raw address of each batch's matrix array, captured once in AddBatch so the culling job can
    /// read matrices without going through the group.
    /// </summary>
    private NativeList<nint> _matrixPtrs;

    private JobHandle _lastCullJh;
    
    private JobHandle _wipCullJh;
    private int _wipCullFrame;
    
    /// <summary>
    /// Set by SetDependency and consumed by the next culling callback, which only honours it if the
    /// recorded frame equals the current one.
    /// </summary>
    private (JobHandle jobsHandle, int frame) _zoneBatchingJobsHandle;

    static SharedBatchRenderer()
    {
        // Compiled once per type so every instance shares the same Burst function pointers.
        _markAllCulled = BurstCompiler.CompileFunctionPointer<MarkAllCulledDelegate>(MarkAllCulled).Invoke;
        _cullWholeZoneMainThread = BurstCompiler.CompileFunctionPointer<CullWholeZoneMainThreadDelegate>(CullWholeZoneMainThread).Invoke;
    }

    public SharedBatchRenderer()
    {
        _batchRendererGroup = new BatchRendererGroup(CullingCallback);
        _cullData = new NativeList<BatchCullData>(32, Allocator.Persistent);
        _matrixPtrs = new NativeList<nint>(32, Allocator.Persistent);
    }

    public void Dispose()
    {
        _batchRendererGroup.Dispose();
        _cullData.Dispose();
        _matrixPtrs.Dispose();
    }

    public SharedBatchRendererAdapter GetAdapter() => new SharedBatchRendererAdapter(this);

    public unsafe int AddBatch(Mesh mesh, int subMeshIndex, Material material, int layer, ShadowCastingMode castShadows,
        bool receiveShadows, bool invertCulling, Bounds bounds, int instanceCount, MaterialPropertyBlock customProps,
        GameObject associatedSceneObject, SharedBatchRendererAdapter adapter, int adapterLocalId)
    {
        // The group's return value serves as the master id, and the lists below are appended in
        // the same order so index masterId addresses this batch in each of them.
        var masterId = _batchRendererGroup.AddBatch(mesh, subMeshIndex, material, layer, castShadows, 
            receiveShadows, invertCulling, bounds, instanceCount, customProps, associatedSceneObject);
        _batchMappings.Add(new BatchData(adapter, adapterLocalId));
        _cullData.Add(new BatchCullData());
        _matrixPtrs.Add((nint)_batchRendererGroup.GetBatchMatrices(masterId).GetUnsafePtr());
        return masterId;
    }

    public void RemoveBatch(int batchId)
    {
        // Removing from the group moves its last batch into batchId, so each local list does the
        // same swap-back to stay aligned with the group's indices.
        _batchRendererGroup.RemoveBatch(batchId);
        // Do a matching swap back of the batch mappings
        _batchMappings.RemoveAtSwapBack(batchId);
        _cullData.RemoveAtSwapBack(batchId);
        _matrixPtrs.RemoveAtSwapBack(batchId);
        
        // If the removed batch was not the last, the batch that was last now sits at batchId and
        // its adapter must learn its new master id. Example: with 5 batches, removing 1 moves
        // batch 4 to index 1, and its adapter's map entry is rewritten to 1.
        if (batchId < _batchMappings.Count)
        {
            var batchData = _batchMappings[batchId];
            batchData.Adapter.OnMasterBatchMoved(batchData.AdapterLocalId, batchId);
        }
    }

    internal void PushMetadataToBatch(int batchId, ref BatchCullData cullData)
    {
        var batchData = _batchMappings[batchId];
        _cullData[batchId] = cullData;
        _batchMappings[batchId] = batchData;
    }

    public void SetInstancingData(int batchIndex, int instanceCount, MaterialPropertyBlock customProps)
    {
        _batchRendererGroup.SetInstancingData(batchIndex, instanceCount, customProps);
    }

    /// <summary>
    /// The returned array belongs to the group; the same memory is what the pointer stored in
    /// _matrixPtrs refers to.
    /// </summary>
    public NativeArray<Matrix4x4> GetBatchMatrices(int batchIndex) => _batchRendererGroup.GetBatchMatrices(batchIndex);

    /// <summary>
    /// Called by an adapter after its own swap-back gave this master batch a different local id.
    /// </summary>
    public void OnAdapterBatchMoved(int masterId, int newLocalId)
    {
        // Replace entry with the updated one
        var batchData = _batchMappings[masterId];
        _batchMappings[masterId] = new BatchData(batchData.Adapter, newLocalId);
    }

    public static void SetBatchShadowRenderingState(bool newState)
    {
        _shadowRenderingEnabled = newState;
    }

    /// <summary>
    /// Pairs the handle with the current frame so that a handle set in an earlier frame is ignored
    /// by the culling callback.
    /// </summary>
    public void SetDependency(JobHandle dependsOn)
    {
        _zoneBatchingJobsHandle = (dependsOn, Time.frameCount);
    }

    private readonly struct BatchData
    {
        public readonly SharedBatchRendererAdapter Adapter;
        public readonly int AdapterLocalId;
        
        public BatchData(SharedBatchRendererAdapter adapter, int adapterLocalId)
        {
            Adapter = adapter;
            AdapterLocalId = adapterLocalId;
        }
    }

    /// <summary>
    /// Called from the BatchRendererGroup to cull the instances of every batch against the culling planes.
    /// </summary>
    private JobHandle CullingCallback(
        BatchRendererGroup rendererGroup,
        BatchCullingContext cullingContext)
    {
        // Nothing is scheduled here; setting visibleCount to 0 on every batch hides all instances
        // for this culling pass.
        if (!_shadowRenderingEnabled)
        {
            var batchVisibility = (NativeRefView<BatchVisibility>)cullingContext.batchVisibility;
            _markAllCulled(ref batchVisibility);
            return default;
        }

        if (_wipCullFrame != Time.frameCount)
        {
            _wipCullFrame = Time.frameCount;
            // Promotes the most recently scheduled cull job to _lastCullJh so the new job runs
            // after it and two cull jobs never write the shared lists concurrently.
            _lastCullJh = _wipCullJh;
            _wipCullFrame = 0;
        }
        
        var (dependencies, depFrame) = _zoneBatchingJobsHandle;
        var lastCullJh = _lastCullJh;
        if (depFrame == Time.frameCount)
        {
            lastCullJh = JobHandle.CombineDependencies(lastCullJh, dependencies);
        }
        // The dependency is consumed by the first callback that reads it, so later callbacks in
        // the same frame depend only on the cull job chain.
        _zoneBatchingJobsHandle = default;

        // The packets are TempJob memory, released by the Dispose scheduled after the cull job
        // finishes.
        var planes = FrustumPlanes.BuildSOAPlanePackets(cullingContext.cullingPlanes, Allocator.TempJob);;
        var cullJh = Cull.Create(ref planes, ref _matrixPtrs, ref _cullData,
            ref cullingContext.visibleIndices, ref cullingContext.batchVisibility).Schedule(lastCullJh);
        cullJh = planes.Dispose(cullJh);

        _wipCullJh = cullJh;
        return cullJh;
    }
    
    private delegate void CullWholeZoneMainThreadDelegate(ref NativeRefView<FrustumPlanes.PlanePacket4> planes,
        ref NativeRefView<nint> matrixArrPtrs, ref NativeRefView<BatchCullData> cullDataPtrs,
        ref NativeRefView<int> visibleIndices, ref NativeRefView<BatchVisibility> batchVisibilities);
    
    private delegate void MarkAllCulledDelegate(ref NativeRefView<BatchVisibility> _batchVisibilities);

    [BurstCompile]
    private static void MarkAllCulled(ref NativeRefView<BatchVisibility> _batchVisibilities)
    {
        for (int i = _batchVisibilities.Length, j = 0; j < i; j++)
        {
            var batchVisibility = _batchVisibilities[j];
            batchVisibility.visibleCount = 0;
            _batchVisibilities[j] = batchVisibility;
        }
    }

    [BurstCompile]
    private static unsafe void CullWholeZoneMainThread(ref NativeRefView<FrustumPlanes.PlanePacket4> planes,
        ref NativeRefView<nint> matrixArrPtrs, ref NativeRefView<BatchCullData> cullDataItems,
        ref NativeRefView<int> visibleIndices, ref NativeRefView<BatchVisibility> batchVisibilities)
    {
        for (int j = 0; j < batchVisibilities.Length; j++)
        {
            var batchData = (Matrix4x4*)matrixArrPtrs[j];
            ref var cullData = ref cullDataItems.ElementRef(j);
            var aabbs = cullData.AssetsBounds;
            var hideVolumeMasks = cullData.HideVolumeMasks;
            
            var batchVisibility = batchVisibilities[j];
            var cullingSplitIndex = cullData.DataOffset;
            
            var visibleCount = 0;
            var numItems = batchVisibility.instancesCount;
            var instanceVisibilityOffset = batchVisibility.offset;

            for (int i = 0; i < numItems; i++)
            {
                // Instances whose matrix starts with NaN are not drawn
                if (float.IsNaN(batchData[i][0])) continue;

                var cullSplitIndex = cullingSplitIndex + i;
                if (hideVolumeMasks[cullSplitIndex] != 0) continue;

                var aabb = aabbs[cullSplitIndex];
                var aabb2 = aabb.ToAABB();
                var intersectResult = Intersect2(planes, aabb2);
                
                if (intersectResult != FrustumPlanes.IntersectResult.Out)
                {
                    visibleIndices[instanceVisibilityOffset + visibleCount] = i;
                    visibleCount += 1;
                }
            }
            
            batchVisibility.visibleCount = visibleCount;
            batchVisibilities[j] = batchVisibility;
        }
    }

    /// <summary>
    /// Computes four dot products at once, one per lane, for planes stored in structure-of-arrays
    /// form.
    /// </summary>
    static float4 dot4(float4 xs, float4 ys, float4 zs,
        float4 mx, float4 my, float4 mz)
    {
        return xs*mx + ys*my + zs*mz;
    }

    /// <summary>
    /// Classifies a box against every plane in the packets using the center and extents form. For
    /// each plane, dist is the signed distance of the center and rad is the extent projected onto
    /// the plane normal; if dist + rad &lt;= 0 the whole box lies on the negative side. Example:
    /// center (0,0,5), extents (1,1,1), plane normal (0,0,1) with distance -10 gives dist -5 and
    /// rad 1, so -4 &lt;= 0 and the box is Out.
    /// </summary>
    static FrustumPlanes.IntersectResult Intersect2(NativeRefView<FrustumPlanes.PlanePacket4> cullingPlanePackets, AABB a)
    {
        var aCenter = a.Center;
        var cx = aCenter.xxxx;
        var cy = aCenter.yyyy;
        var cz = aCenter.zzzz;
        
        var aExtents = a.Extents;
        var ex = aExtents.xxxx;
        var ey = aExtents.yyyy;
        var ez = aExtents.zzzz;

        int4 outCounter = 0;
        int4 inCounter = 0;
        for (int i = 0; i < cullingPlanePackets.Length; ++i)
        {
            FrustumPlanes.PlanePacket4 p = cullingPlanePackets[i];
            var dist = dot4(p.Xs, p.Ys, p.Zs, cx, cy, cz) + p.Distances;
            var rad = dot4(ex, ey, ez, math.abs(p.Xs), math.abs(p.Ys), math.abs(p.Zs));
            // A single plane with the box fully behind it is enough for Out.
            outCounter += (int4)(dist + rad <= 0);
            inCounter += (math.select(0, 1, dist > rad));
        }

        var totalIn = math.csum(inCounter);
        var anyOut = math.csum(outCounter);

        if (anyOut != 0)
            return FrustumPlanes.IntersectResult.Out;
        // In needs dist > rad on all four lanes of every packet; otherwise the box straddles at
        // least one plane and is Partial.
        if (totalIn != 4*cullingPlanePackets.Length)
            return FrustumPlanes.IntersectResult.Partial;
        return FrustumPlanes.IntersectResult.In;
    }

    /// Culls the instances of every batch against the culling planes
    [BurstCompile]
    struct Cull : IJob
    {
        private NativeArray<FrustumPlanes.PlanePacket4> _planes;   // culling planes, PlanePacket4 format
        [ReadOnly] private NativeArray<nint> _matrixArrPtrs;
        [ReadOnly] private NativeArray<BatchCullData> _cullDataItems; // 1 item per batch / draw call
        private NativeArray<int> _visibleIndices; // indices of the visible instances
        private NativeArray<BatchVisibility> _batchVisibilities;

        public static Cull Create(ref NativeArray<FrustumPlanes.PlanePacket4> planes, ref NativeList<nint> matrixArrPtrs,
            ref NativeList<BatchCullData> cullDataItems,
            ref NativeArray<int> visibleIndices,
            ref NativeArray<BatchVisibility> batchVisibilities)
        {
            return new Cull
            {
                _planes = planes,
                _matrixArrPtrs = matrixArrPtrs,
                _cullDataItems = cullDataItems,
                _visibleIndices = visibleIndices,
                _batchVisibilities = batchVisibilities,
            };
        }

        /// <summary>
        /// For each batch, writes the local indices of the instances that pass into visibleIndices,
        /// packed from the batch's offset. Example: offset 100 and four instances with instance 1
        /// culled gives visibleIndices[100..102] = 0, 2, 3 and visibleCount 3.
        /// </summary>
        public unsafe void Execute()
        {
            for (int j = 0; j < _batchVisibilities.Length; j++)
            {
                var batchData = (Matrix4x4*)_matrixArrPtrs[j];
                ref var cullData = ref _cullDataItems.ElementReadOnlyRef(j);
                var aabbs = cullData.AssetsBounds;
                var hideVolumeMasks = cullData.HideVolumeMasks;

                var batchVisibility = _batchVisibilities[j];
                // Instance i of this batch uses element DataOffset + i of the zone-wide bounds and
                // hide-mask arrays, so those arrays must hold at least DataOffset + instancesCount
                // entries.
                var cullingSplitIndex = cullData.DataOffset;

                var visibleCount = 0;
                var numItems = batchVisibility.instancesCount;
                var instanceVisibilityOffset = batchVisibility.offset;

                for (int i = 0; i < numItems; i++)
                {
                    // Instances whose matrix starts with NaN are not drawn
                    if (float.IsNaN(batchData[i][0])) continue;
                    var cullSplitIndex = cullingSplitIndex + i;
                    // Any nonzero mask value hides the instance, whatever the bits are.
                    if (hideVolumeMasks[cullSplitIndex] != 0) continue;

                    var aabb = aabbs[cullSplitIndex];
                    var aabb2 = aabb.ToAABB();
                    var intersectResult = Intersect2((NativeRefView<FrustumPlanes.PlanePacket4>)_planes, aabb2);
                    // Partial counts as visible, so an instance is dropped only when its bounds
                    // lie entirely outside one plane.
                    if (intersectResult != FrustumPlanes.IntersectResult.Out)
                    {
                        _visibleIndices[instanceVisibilityOffset + visibleCount] = i;
                        visibleCount += 1;
                    }
                }

                batchVisibility.visibleCount = visibleCount;
                _batchVisibilities[j] = batchVisibility;
            }
        }
    }

    /// <summary>
    /// Holds raw pointers into the arrays given to the constructor, so those arrays must stay
    /// allocated for as long as any cull job may read this value.
    /// </summary>
    public readonly struct BatchCullData
    {
        public readonly int DataOffset;
        public readonly unsafe Bounds* AssetsBounds;
        public readonly unsafe ushort* HideVolumeMasks;
        
        public unsafe BatchCullData(int dataOffset, NativeArray<Bounds> zoneBounds, NativeArray<ushort> hideVolumeMasks)
        {
            DataOffset = dataOffset;
            AssetsBounds = (Bounds*) zoneBounds.GetUnsafePtr();
            HideVolumeMasks = (ushort*) hideVolumeMasks.GetUnsafePtr();
        }
    }
}
