/*
 * Keeps, for one zone, the shadow-only instanced draw batches, static and dynamic lights, and
 * physics bodies of its placeables, and rebuilds them through a chain of scheduled jobs.
 * MaterializePass1 surveys the zone's asset sets into temporary maps and schedules collider and
 * light audits. MaterializePass2 turns those summaries into TsBatch slots, each split into Unity
 * batches of at most 500 instances, and schedules jobs that fill matrices, identifiers, bounds and
 * hide-volume masks in zone-wide arrays. PostMaterialize then merges dynamic instance data into
 * those arrays, hands everything to the GPU state and queues the temporaries for disposal.
 * BatchDynamicPass1 and BatchDynamicPass2 recompute and copy moving placeables' matrices, while
 * Update and HandleMissingPlaceables poll for missing prototypes, set NeedsRebuild, and finally
 * report the zone as presented.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Bounce;
using Bounce.BlobAssets;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using Spaghet.Runtime;
using Spaghet.VM;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Profiling;
using UnityEngine.Rendering;

/// <summary>
/// Instances are created only through Spawn, which runs Init so all persistent containers exist
/// before any pass is called. Dispose releases them and can safely be called again because each
/// container is reset to default.
/// </summary>
[BurstCompile]
public class ZonePresentation : IZonePresentation
{
    private const int CULL_PER_BATCH_INSTANCE_THRESHOLD = 2000;
    /// <summary>
    /// Seconds, measured with Time.time, that must pass with no missing placeables and no pending
    /// rebuild before HandleMissingPlaceables marks the zone as presented.
    /// </summary>
    private const float HAS_PRESENTED_TIME_THRESHOLD = 0.6f;

    private IBoardPresentation _boardPresentation;

    public IPresentationOwner Owner { get; private set; }



    private SharedBatchRenderer _sharedBatchRenderer;
    private SharedBatchRendererAdapter _sharedBatchRendererAdapter;


    /// <summary>
    /// Maps a mesh renderer index to the TsBatch slot that draws it. An entry is removed when its
    /// renderer disappears from the survey, and it is rewritten whenever GetTsBatch builds or
    /// rebuilds the slot.
    /// </summary>
    private NativeHashMap<int, int> _meshRendererIndexToTsBatchIndexMap;
    /// <summary>
    /// Invariant checked by SanityCheck: the list index is the Unity batch id, and that id appears
    /// exactly once in the TsBatch it points to. Removals swap the last entry down, so the list
    /// stays dense.
    /// </summary>
    private NativeList<int> _unityBatchIdToTsBatchIndexLookup; // unityBatchIndex => TsBatchIndex

    /// <summary>
    /// Slots are never shrunk. A freed slot goes into _tsBatchesHoles and is reused before the list
    /// grows.
    /// </summary>
    private NativeList<TsBatchInfo> _tsBatches;
    private NativeList<int> _tsBatchesHoles;
    /// <summary>
    /// Cleared and refilled by SurveyAssets in MaterializePass1, and read by both dynamic batching
    /// jobs. When it is empty, the dynamic passes schedule no work.
    /// </summary>
    private NativeList<DynamicPlaceableRoot> _dynamicPlaceables; // Transform, rigidbody and velocity are written from here...
    /// <summary>
    /// One entry per mesh renderer that has dynamic instances. It records where those instances sit
    /// in the dynamic intermediate arrays and where they start within the renderer's batch range.
    /// </summary>
    private NativeList<DynamicMeshRendererBatchInfo> _dynamicMeshRendererIntermediateInfo;
    /// <summary>
    /// Kept at the same length as the info list, so CopyFrom can hand the jobs a snapshot while the
    /// info list itself is read on the main thread.
    /// </summary>
    private NativeList<DynamicMeshRendererBatchInfo> _dynamicMeshRendererIntermediateTmpCopy;
    /// <summary>
    /// These three lists and the matrices list below share one index space, the dynamic instance
    /// offset, and only ever grow.
    /// </summary>
    private NativeList<PlaceableGpuIdentifier> _dynamicMeshRendererIdentifiers;
    private NativeList<Bounds> _dynamicTransformedBounds;
    private NativeList<ushort> _dynamicVolumeMasks;
    private NativeList<float4x4> _dynamicIntermediateMatrices;


    /// <summary>
    /// Appended by WriteStaticColliders jobs, so its length is valid only after
    /// _rebuildStaticCollidersJob completes, which GetRigidBodyCounts enforces.
    /// </summary>
    private NativeList<RigidBody> _staticRigidBodies;
    /// <summary>
    /// Cleared and refilled by the BatchDynamic job in BatchDynamicPass1. The motion and velocity
    /// lists are filled alongside it.
    /// </summary>
    private NativeList<RigidBody> _dynamicRigidBodies;
    private NativeList<MotionData> _dynamicMotions;
    private NativeList<MotionVelocity> _dynamicVelocities;


    /// <summary>
    /// Set when a missing placeable becomes available or SetDirty is called, and cleared at the
    /// start of MaterializePass1 and in PostMaterialize.
    /// </summary>
    public bool NeedsRebuild { get; private set; }
    /// <summary>
    /// A default NGuid marks an entry that has already been resolved. Update counts such entries as
    /// found, and the list is cleared only when every entry is resolved.
    /// </summary>
    private NativeList<NGuid> _missingPlaceables;
    /// <summary>
    /// Placeables that became registered since the last rebuild. MaterializePass1 re-drops them in
    /// every asset set, and PostMaterialize clears the list.
    /// </summary>
    private NativeList<NGuid> _placeablesToDropOnRebuild;

    /// <summary>
    /// One description per static dataset subsection of a mesh renderer, built in MaterializePass2
    /// and then turned into one write job each.
    /// </summary>
    private readonly BList<WriteBatchTaskDescription> _tmpJobDescriptions = new BList<WriteBatchTaskDescription>(20);
    private readonly List<IAssetSet> _tempDataSets = new List<IAssetSet>();


    /// <summary>
    /// TsBatch indices in the order their ZoneWideDataOffset values were assigned in
    /// MaterializePass2, which is also ascending offset order. It is passed to the GPU state.
    /// </summary>
    private NativeList<int> _tsBatchesIndicesOrderedByZoneWideData;

    /// <summary>
    /// Start index for the load loop in HandleMissingPlaceables.
    /// </summary>
    private int _lastMissingAssetLength = 0;

    /// <summary>
    /// Reset to the current time whenever missing placeables exist. The presented check measures
    /// the quiet period from this value.
    /// </summary>
    private float _lastTimeThereWeMissingAssets;

    /// <summary>
    /// Zone-wide arrays: each mesh renderer owns the contiguous range starting at its TsBatch's
    /// ZoneWideDataOffset, with static instances first and dynamic ones after them. All three are
    /// reallocated together in MaybeUpdateShaderLookup.
    /// </summary>
    private NativeArray<PlaceableGpuIdentifier> _localIdentifiersLookup; // buffer up to lookupbuffer_size max
    private NativeArray<ushort> _localHideVolumeMasks;
    private NativeArray<Bounds> _transformedBounds;
    /// <summary>
    /// Sum of the Count of all render summaries from the last MaterializePass2, passed to the GPU
    /// state as the number of used slots.
    /// </summary>
    private int _totalInstanceCount;
    /// <summary>
    /// Snapshot of the missing count taken before the surveys run. MaterializePass2 compares
    /// against it to find out whether this rebuild found the first missing placeables.
    /// </summary>
    private int _tempMissingPlaceableCount;

    /// <summary>
    /// Last scheduled batch write or dynamic batch job. MaterializePass1 waits on it, and the
    /// temporaries are disposed against it.
    /// </summary>
    private JobHandle _rebuildBatchJob;
    private JobHandle _rebuildStaticCollidersJob;
    private ZoneGpuState _zoneGpuState;

    /// <summary>
    /// Static, so one material load is shared by every zone. It is loaded on the first Init that
    /// finds it null.
    /// </summary>
    private static UnityEngine.Material _shadowMaterial;
    /// <summary>
    /// Created lazily in MaterializePass2 and re-initialised with the light survey totals on each
    /// rebuild.
    /// </summary>
    private PlaceableLightManager.LightSet _lightSet;
    public Bounds ZoneBoundsWithOverlap { get; private set; }
    public bool HasPresented { get; private set; }
    private MeshFilter _meshFilter;
    private bool _disposed;

    /// <summary>
    /// These seven containers are TempJob temporaries allocated in MaterializePass1, read in
    /// MaterializePass2, and queued for disposal in PostMaterialize. The three methods therefore
    /// have to run in that order for each rebuild.
    /// </summary>
    private NativeHashMap<int, RenderSummary> _meshRenderSummaries;
    private NativeMultiHashMap<int, DataSetStaticSubassetLayoutSubsection> _staticMeshRendererIndexToDataSetLookup;
    private NativeMultiHashMap<DataSetIndex, TsLightCount> _staticLightLayoutSurvey;
    private NativeMultiHashMap<DataSetIndex, TsLightCount> _dynamicLightLayoutSurvey;
    private NativeHashMap<int, int> _staticLightSurveyTotals;
    private NativeHashMap<int, int> _dynamicLightSurveyTotals;
    private NativeHashMap<NGuid, int> _placeablesWithLights;

    /// <summary>
    /// Returns the native list handle itself, so callers see the same memory that this class
    /// mutates.
    /// </summary>
    public NativeList<TsBatchInfo> TsBatches => _tsBatches;

    private ZonePresentation() { }

    /// <summary>
    /// The only way to construct an instance, ensuring Init has run before use.
    /// </summary>
    public static ZonePresentation Spawn(IBoardPresentation boardPresentation, IPresentationOwner owner, SharedBatchRenderer sharedBatchRenderer)
    {
        var ins = new ZonePresentation();
        ins.Init(boardPresentation, owner, sharedBatchRenderer);
        return ins;
    }



    /// <summary>
    /// Allocates every persistent container, builds the overlap bounds and registers the zone with
    /// the board. The cast requires the board presentation to be a BoardPresentation, otherwise an
    /// InvalidCastException is thrown.
    /// </summary>
    private void Init(IBoardPresentation boardPresentation, IPresentationOwner owner, SharedBatchRenderer sharedBatchRenderer)
    {
        Owner = owner;
        _boardPresentation = boardPresentation;
        _sharedBatchRenderer = sharedBatchRenderer;
        _sharedBatchRendererAdapter = sharedBatchRenderer.GetAdapter();

        _meshRendererIndexToTsBatchIndexMap = new NativeHashMap<int, int>(10, Allocator.Persistent);
        _unityBatchIdToTsBatchIndexLookup = new NativeList<int>(10, Allocator.Persistent);

        _tsBatches = new NativeList<TsBatchInfo>(0x20, Allocator.Persistent);
        _tsBatchesHoles = new NativeList<int>(4, Allocator.Persistent);
        _dynamicPlaceables = new NativeList<DynamicPlaceableRoot>(0x10, Allocator.Persistent);

        _staticRigidBodies = new NativeList<RigidBody>(64, Allocator.Persistent);
        _dynamicRigidBodies = new NativeList<RigidBody>(64, Allocator.Persistent);
        _dynamicMotions = new NativeList<MotionData>(64, Allocator.Persistent);
        _dynamicVelocities = new NativeList<MotionVelocity>(64, Allocator.Persistent);

        _missingPlaceables = new NativeList<NGuid>(10, Allocator.Persistent);
        _placeablesToDropOnRebuild = new NativeList<NGuid>(0, Allocator.Persistent);
        _tsBatchesIndicesOrderedByZoneWideData = new NativeList<int>(10, Allocator.Persistent);

        _dynamicMeshRendererIntermediateInfo = new NativeList<DynamicMeshRendererBatchInfo>(0, Allocator.Persistent);
        _dynamicMeshRendererIntermediateTmpCopy = new NativeList<DynamicMeshRendererBatchInfo>(0, Allocator.Persistent);
        _dynamicIntermediateMatrices = new NativeList<float4x4>(0, Allocator.Persistent);
        _dynamicMeshRendererIdentifiers = new NativeList<PlaceableGpuIdentifier>(0, Allocator.Persistent);

        _dynamicTransformedBounds = new NativeList<Bounds>(0, Allocator.Persistent);
        _dynamicVolumeMasks = new NativeList<ushort>(0, Allocator.Persistent);


        if (_shadowMaterial == null)
            _shadowMaterial = Resources.Load<UnityEngine.Material>(@"TS_Zone_OccluderMaterial");

        _zoneGpuState = new ZoneGpuState();

        // The apron is added only to the maximum corner. For example, bounds from (0,0,0) to
        // (16,16,16) become (0,0,0) to (24,24,24).
        const float fowApron = 8;
        var zoneMinY = owner.Bounds.min;
        var zoneMaxY = owner.Bounds.max + new Vector3(fowApron, fowApron, fowApron);
        var boundsOverlap = new Bounds();
        boundsOverlap.SetMinMax(zoneMinY, zoneMaxY);
        ZoneBoundsWithOverlap = boundsOverlap;

        // With size 1, CalcSizeForLookupBuffer returns 128, so the zone-wide arrays exist before
        // the first rebuild.
        MaybeUpdateShaderLookup(1);


        _lastTimeThereWeMissingAssets = Time.time;
        HasPresented = false;
        ((BoardPresentation)_boardPresentation).RegisterZoneForRendering(boundsOverlap, Owner.Code, this, _zoneGpuState);
    }

    /// <summary>
    /// Marks the instance as disposed first, so SetFogOfWarMesh ignores meshes that arrive late.
    /// Each container is disposed only if it was created and is then set to default, which makes a
    /// second call skip it.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        _zoneGpuState?.Dispose();
        _sharedBatchRendererAdapter?.Dispose();
        _sharedBatchRendererAdapter = null;

        if (_meshRendererIndexToTsBatchIndexMap.IsCreated)
        {
            _meshRendererIndexToTsBatchIndexMap.Dispose();
            _meshRendererIndexToTsBatchIndexMap = default;
        }
        if (_unityBatchIdToTsBatchIndexLookup.IsCreated)
        {
            _unityBatchIdToTsBatchIndexLookup.Dispose();
            _unityBatchIdToTsBatchIndexLookup = default;
        }
        if (_tsBatches.IsCreated)
        {
            _tsBatches.Dispose();
            _tsBatches = default;
        }
        if (_tsBatchesHoles.IsCreated)
        {
            _tsBatchesHoles.Dispose();
            _tsBatchesHoles = default;
        }

        if (_missingPlaceables.IsCreated)
        {
            _missingPlaceables.Dispose();
            _missingPlaceables = default;
        }

        if (_placeablesToDropOnRebuild.IsCreated)
        {
            _placeablesToDropOnRebuild.Dispose();
            _placeablesToDropOnRebuild = default;
        }

        if (_localIdentifiersLookup.IsCreated)
        {
            _localIdentifiersLookup.Dispose();
            _localIdentifiersLookup = default;
        }
        if (_localHideVolumeMasks.IsCreated)
        {
            _localHideVolumeMasks.Dispose();
            _localHideVolumeMasks = default;
        }
        if (_transformedBounds.IsCreated)
        {
            _transformedBounds.Dispose();
            _transformedBounds = default;
        }

        if (_dynamicPlaceables.IsCreated)
        {
            _dynamicPlaceables.Dispose();
            _dynamicPlaceables = default;
        }

        if (_dynamicMeshRendererIntermediateInfo.IsCreated)
        {
            _dynamicMeshRendererIntermediateInfo.Dispose();
            _dynamicMeshRendererIntermediateInfo = default;
        }

        if (_dynamicMeshRendererIntermediateTmpCopy.IsCreated)
        {
            _dynamicMeshRendererIntermediateTmpCopy.Dispose();
            _dynamicMeshRendererIntermediateTmpCopy = default;
        }
        if (_dynamicIntermediateMatrices.IsCreated)
        {
            _dynamicIntermediateMatrices.Dispose();
            _dynamicIntermediateMatrices = default;
        }
        if (_dynamicMeshRendererIdentifiers.IsCreated)
        {
            _dynamicMeshRendererIdentifiers.Dispose();
            _dynamicMeshRendererIdentifiers = default;
        }
        if (_dynamicTransformedBounds.IsCreated)
        {
            _dynamicTransformedBounds.Dispose();
            _dynamicTransformedBounds = default;
        }
        if (_dynamicVolumeMasks.IsCreated)
        {
            _dynamicVolumeMasks.Dispose();
            _dynamicVolumeMasks = default;
        }
        if (_staticRigidBodies.IsCreated)
        {
            _staticRigidBodies.Dispose();
            _staticRigidBodies = default;
        }
        if (_dynamicRigidBodies.IsCreated)
        {
            _dynamicRigidBodies.Dispose();
            _dynamicRigidBodies = default;
        }
        if (_dynamicMotions.IsCreated)
        {
            _dynamicMotions.Dispose();
            _dynamicMotions = default;
        }
        if (_dynamicVelocities.IsCreated)
        {
            _dynamicVelocities.Dispose();
            _dynamicVelocities = default;
        }
        if (_tsBatchesIndicesOrderedByZoneWideData.IsCreated)
        {
            _tsBatchesIndicesOrderedByZoneWideData.Dispose();
            _tsBatchesIndicesOrderedByZoneWideData = default;
        }


        _lightSet?.Dispose();

        // The fog-of-war GameObject is created lazily by SetFogOfWarMesh, so it may not exist.
        if (_meshFilter != null)
            UnityEngine.Object.Destroy(_meshFilter.gameObject);
    }

    /// <summary>
    /// Polls for missing placeables that have since been registered. Each one found is zeroed,
    /// queued for a re-drop and flags a rebuild. Returns true once nothing is missing. For example,
    /// [A, default, B] with only A registered gives found = 2 of 3, so the list becomes [default,
    /// default, B] and the method returns false.
    /// </summary>
    public bool Update()
    {
        var found = 0;
        var missingCount = _missingPlaceables.Length;
        for (var i = 0; i < missingCount; i++)
        {
            var placeableId = _missingPlaceables[i];
            if (placeableId == default)
                found++;
            else if (PlaceableManager.PlaceableIsRegistered(placeableId))
            {
                found++;
                _missingPlaceables[i] = default;
                _placeablesToDropOnRebuild.Add(ref placeableId);
                NeedsRebuild = true;
            }
        }
        // Entries are cleared only when all are resolved. Partially resolved lists keep their
        // default entries so indices used by HandleMissingPlaceables stay stable.
        if (found == missingCount)
            _missingPlaceables.Clear();
        return (_missingPlaceables.Length == 0);
    }

    public void SetDirty()
    {
        this.NeedsRebuild = true;
    }

    /// <summary>
    /// Rounds up to a power of two with a floor of 128. For example, 300 gives 512 and 50 gives
    /// 128.
    /// </summary>
    private int CalcSizeForLookupBuffer(int size)
    {
        return math.max(128, Mathf.NextPowerOfTwo(size));
    }
    /// <summary>
    /// Reallocation discards the previous contents of all three arrays. Identifiers are zeroed,
    /// while bounds and masks start uninitialised and are filled by the batch write jobs.
    /// </summary>
    private void MaybeUpdateShaderLookup(int size)
    {
        var required = CalcSizeForLookupBuffer(size);
        if (!_localIdentifiersLookup.IsCreated || _localIdentifiersLookup.Length < size)
        {
            if (_localIdentifiersLookup.IsCreated)
            {
                _localIdentifiersLookup.Dispose();
                _transformedBounds.Dispose();
                _localHideVolumeMasks.Dispose();
            }
            _localIdentifiersLookup = new NativeArray<PlaceableGpuIdentifier>(required, Allocator.Persistent, NativeArrayOptions.ClearMemory);
            _transformedBounds = new NativeArray<Bounds>(required, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
            _localHideVolumeMasks = new NativeArray<ushort>(required, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        }
    }

    /// <summary>
    /// Frees the TsBatch of every mapped mesh renderer that no longer appears in this rebuild's
    /// summaries, and returns the slot to the holes list. The keys are copied first because the
    /// removal edits the map.
    /// </summary>
    private void RemoveUnnecessaryBatches(NativeHashMap<int, RenderSummary> meshRenderSummaries)
    {
        using (var keys = _meshRendererIndexToTsBatchIndexMap.GetKeyArray(Allocator.Temp))
        {
            var length = keys.Length;
            for (var i = 0; i < length; i++)
            {
                var meshRendererIndex = keys[i];
                if (!meshRenderSummaries.ContainsKey(meshRendererIndex))
                    RemoveTsBatchByMeshRendererIndex(meshRendererIndex, true);
            }
        }
    }

    /// <summary>
    /// Removes every Unity batch of one TsBatch. Each id is swap-removed from the lookup: the last
    /// id is moved into the freed position, and the TsBatch owning it is retargeted so the lookup
    /// index still equals the id. When addToHoles is false, the caller reuses the same slot at
    /// once.
    /// </summary>
    private void RemoveTsBatchByMeshRendererIndex(int meshRendererIndex, bool addToHoles)
    {
        var tsBatchIndex = _meshRendererIndexToTsBatchIndexMap[meshRendererIndex];
        _meshRendererIndexToTsBatchIndexMap.Remove(meshRendererIndex);
        ref var tsBatchInfo = ref _tsBatches.ElementRef(tsBatchIndex);
        var length = tsBatchInfo.UnityBatchLength;
        for (var i = 0; i < length; i++)
        {
            var removeId = tsBatchInfo.GetUnityBatchId(i);
            // Marks the id as gone in this TsBatch before any swap. If the moved last id belongs
            // to this same TsBatch, its entry is then rewritten correctly rather than colliding
            // with the removed one.
            tsBatchInfo.UpdateUnityBatchId(removeId, ushort.MaxValue);
            var movedId = _unityBatchIdToTsBatchIndexLookup.Length - 1;
            if (movedId != removeId)
            {
                var otherBatchIndex = _unityBatchIdToTsBatchIndexLookup[movedId];
                ref var otherTsBatchInfo = ref _tsBatches.ElementRef(otherBatchIndex);
                otherTsBatchInfo.UpdateUnityBatchId(movedId, removeId);
            }
            _sharedBatchRendererAdapter.RemoveBatch(removeId);
            _unityBatchIdToTsBatchIndexLookup.RemoveAtSwapBack(removeId);
        }

        tsBatchInfo.ClearUnityBatches();
        if (addToHoles)
            _tsBatchesHoles.Add(ref tsBatchIndex);
    }

    /// <summary>
    /// Returns a TsBatch slot sized for this renderer's instance count. A slot with an unchanged
    /// count is kept and only has its offset and metadata refreshed. A changed count tears down the
    /// Unity batches and rebuilds them in the same slot, because tsBatchIndex keeps the old value.
    /// A new renderer takes a hole or appends a slot.
    /// </summary>
    private int GetTsBatch(int meshRendererIndex, RenderSummary subAssetSummary, int shaderLookupOffset)
    {
        var requiredInstanceCount = subAssetSummary.Count;
        if (_meshRendererIndexToTsBatchIndexMap.TryGetValue(meshRendererIndex, out var tsBatchIndex))
        {
            ref var tsbatchInfo = ref _tsBatches.ElementRef(tsBatchIndex);
            if (requiredInstanceCount != tsbatchInfo.InstanceCount)
            {
                BDebug.AssertHard(tsbatchInfo.MeshRendererIndex == meshRendererIndex, "MeshRenderer to TsBatch index incorrect");
                RemoveTsBatchByMeshRendererIndex(meshRendererIndex, false);
                // Need to remove old batch
            }
            else
            { // No ynity batch buildup required
                // The zone-wide offset moved, so each Unity batch's instancing data is reset. For
                // example, 1200 instances over three batches get 500, 500 and 200.
                if (tsbatchInfo.ZoneWideDataOffset != shaderLookupOffset)
                {
                    var len = tsbatchInfo.UnityBatchLength;
                    for (int i = 0, cnt = requiredInstanceCount; i < len; i++)
                    {
                        var unityBatchId = tsbatchInfo.GetUnityBatchId(i);
                        _sharedBatchRendererAdapter.SetInstancingData(unityBatchId, math.min(cnt, 500), null);
                        cnt -= 500;
                    }
                    tsbatchInfo.ZoneWideDataOffset = shaderLookupOffset;
                }
                _sharedBatchRendererAdapter.PushMetadataToBatches(ref tsbatchInfo, _transformedBounds, _localHideVolumeMasks);
                return tsBatchIndex;
            }

        }
        else if (_tsBatchesHoles.Length > 0)
        {
            // Takes the first hole. The swap-back moves the last hole to the front, so holes are
            // reused in no particular order.
            tsBatchIndex = _tsBatchesHoles[0];
            _tsBatchesHoles.RemoveAtSwapBack(0);
        }
        else
        {
            tsBatchIndex = _tsBatches.Length;
            _tsBatches.Add(new TsBatchInfo());
        }

        // unity drawmeshinstancing can only draw 500 per call (wtf)
        var requiredUnityBatches = TsBatchInfo.CalcRequiredBatchCount(requiredInstanceCount);

        ref var tsBatchInfo = ref _tsBatches.ElementRef(tsBatchIndex);
        tsBatchInfo.ClearUnityBatches();
        // Convert.ToUInt16 throws an OverflowException if more than 65535 instances are requested.
        tsBatchInfo.InstanceCount = Convert.ToUInt16(requiredInstanceCount);
        tsBatchInfo.ZoneWideDataOffset = shaderLookupOffset;
        tsBatchInfo.MeshRendererIndex = meshRendererIndex;

        var info = PlaceableManager.GetAssetMeshRendererByIndex(meshRendererIndex);

        tsBatchInfo.ResetToSize(requiredUnityBatches);
        // As this code uses the results, lastBatch is the index of the partial batch and
        // lastBatchCount is its size. For 1200 instances, batch 2 gets 200, then batches 1 and 0
        // get 500 each. With a zero remainder, only the full batches are created.
        TsBatchInfo.CalcBatchedIndex(requiredInstanceCount, out var lastBatch, out var lastBatchCount);
        if (lastBatchCount != 0)
            SetBatch(ref tsBatchInfo, tsBatchIndex, lastBatch, info, subAssetSummary.Bounds, lastBatchCount);

        // Batches are added from the highest index down, and each add appends to the Unity-id
        // lookup in that same order.
        for (var i = lastBatch - 1; i >= 0; i--)
        {
            SetBatch(ref tsBatchInfo, tsBatchIndex, i, info, subAssetSummary.Bounds, 500);
        }
        _meshRendererIndexToTsBatchIndexMap[meshRendererIndex] = tsBatchIndex;

        _sharedBatchRendererAdapter.PushMetadataToBatches(ref tsBatchInfo, _transformedBounds, _localHideVolumeMasks);

        return tsBatchIndex;
    }

    /// <summary>
    /// Adds one shadow-only Unity batch using the renderer's occluder mesh and the shared occluder
    /// material, records its id in the TsBatch, and appends the owning slot to the lookup.
    /// SanityCheck expects the lookup index to equal the returned id. Convert.ToUInt16 throws if
    /// the id exceeds 65535.
    /// </summary>
    private void SetBatch(ref TsBatchInfo tsBatchInfo, int tsBatchIndex, int dstIndex, AssetMeshRenderer info, Bounds bounds, int instanceCount)
    {
        const GameObject gameObject = null;
        var mesh = info.OccluderMesh;
        var id = _sharedBatchRendererAdapter.AddBatch(mesh, info.SubMeshIndex, _shadowMaterial, info.Layer, ShadowCastingMode.ShadowsOnly, false, false, bounds, instanceCount, null, gameObject);
        tsBatchInfo.SetUnityBatch(dstIndex, Convert.ToUInt16(id));
        _unityBatchIdToTsBatchIndexLookup.Add(ref tsBatchIndex);
    }


    /// <summary>
    /// First rebuild pass. It waits for the previous batch job, gathers the active asset sets,
    /// optionally re-drops newly available placeables, and then schedules per-set collider writes
    /// and surveys. Two parallel jobs then summarise the survey into mesh-renderer summaries and
    /// light layouts. The returned handle covers both jobs, and MaterializePass2 must receive it.
    /// </summary>
    public JobHandle MaterializePass1(float time, ShaderStateManager ssm, JobHandle dependsOn)
    {
        // Taken before SurveyAssets can append newly missing placeables, so MaterializePass2 can
        // tell whether this rebuild found the first missing placeables.
        _tempMissingPlaceableCount = _missingPlaceables.Length;

        dependsOn = JobHandle.CombineDependencies(dependsOn, _rebuildBatchJob);
        NeedsRebuild = false;
        _tempDataSets.Clear();
        Owner.ProvideActiveAssetSets(_tempDataSets);


        _dynamicPlaceables.Clear();
        _staticRigidBodies.Clear();
        var emptyDependIndices = new NativeList<NGuid>(0, Allocator.TempJob);
        PlaceableManager.GetInternalPlaceableData(out var assetData, out var reqAssets, out var colliders);
        // Convert.ToByte throws if there are more than 255 active asset sets.
        var dataSetCount = Convert.ToByte(_tempDataSets.Count);


        var survey = new NativeList<AssetSurveyEntry>(100, Allocator.TempJob);
        var reCreateDeps = dependsOn;

        _rebuildStaticCollidersJob = dependsOn;
        // Optional rebuild?
        if (_placeablesToDropOnRebuild.Length != 0)
        {
            // Re-drop jobs for different sets all depend on the same handle and may run in
            // parallel. The surveys wait for all of them.
            using (var jbs = new NativeArray<JobHandle>(dataSetCount, Allocator.Temp, NativeArrayOptions.UninitializedMemory))
            {
                ssm.GetIdInternals(out var shaderStates, out _, out _);
                for (byte i = 0; i < dataSetCount; i++)
                    jbs.ElementRef(i) = _tempDataSets[i].ReDropInAssetsByIds(_placeablesToDropOnRebuild, time, shaderStates, reCreateDeps);
                reCreateDeps = JobHandle.CombineDependencies(jbs);
            }
        }

        // Collider writes are chained one set after another on _rebuildStaticCollidersJob, and so
        // are surveys on reCreateDeps, because each chain appends to one shared list.
        for (byte i = 0; i < dataSetCount; i++)
        {
            var dataSetIndex = i;
            _rebuildStaticCollidersJob = _tempDataSets[i].WriteStaticColliders(AssetDb.Placeables, AssetDb.PlaceableColliders, reqAssets,
                colliders, _staticRigidBodies, _rebuildStaticCollidersJob);
            reCreateDeps = _tempDataSets[i].SurveyAssets(dataSetIndex, survey, _dynamicPlaceables, emptyDependIndices, reqAssets,
                _missingPlaceables, reCreateDeps);
        }

        _meshRenderSummaries = new NativeHashMap<int, RenderSummary>(100, Allocator.TempJob);
        _staticMeshRendererIndexToDataSetLookup = new NativeMultiHashMap<int, DataSetStaticSubassetLayoutSubsection>(100, Allocator.TempJob);
        var subAssetSummaryJh = CreateSubAssetLookup.Create(survey, assetData, reqAssets, _meshRenderSummaries,
            _staticMeshRendererIndexToDataSetLookup).Schedule(reCreateDeps);

        // Disposal is queued after the summary job. It is safe only because the light audit never
        // receives this list.
        emptyDependIndices.Dispose(subAssetSummaryJh);
        var lightCountsPerDataSetIndex = new NativeHashMap<DataSetIndex, int>(30, Allocator.TempJob);
        _staticLightLayoutSurvey = new NativeMultiHashMap<DataSetIndex, TsLightCount>(30, Allocator.TempJob);
        _dynamicLightLayoutSurvey = new NativeMultiHashMap<DataSetIndex, TsLightCount>(30, Allocator.TempJob);
        _staticLightSurveyTotals = new NativeHashMap<int, int>(30, Allocator.TempJob);
        _dynamicLightSurveyTotals = new NativeHashMap<int, int>(30, Allocator.TempJob);
        _placeablesWithLights = new NativeHashMap<NGuid, int>(30, Allocator.TempJob);
        var surveyLightsJh = AuditLights.Create(
            survey,
            assetData,
            reqAssets,
            lightCountsPerDataSetIndex, // <- Contains the full amount of static lights by DataSet.
            _staticLightLayoutSurvey, // <- Contains an entry moment for each static uses of light prototype.
            _dynamicLightLayoutSurvey, // <- Contains an entry moment for each dynamic uses of light prototype.
            _staticLightSurveyTotals,
            _dynamicLightSurveyTotals,
            _placeablesWithLights // <- Contains an entry for each placeable that has lights. Mapping the placeable id to the lightprototype index
        ).Schedule(reCreateDeps);

        lightCountsPerDataSetIndex.Dispose(surveyLightsJh);

        var depIds = JobHandle.CombineDependencies(subAssetSummaryJh, surveyLightsJh);

        // The survey is read by both summary jobs, so its disposal waits for both.
        survey.Dispose(depIds);
        return depIds;
    }

    /// <summary>
    /// Compiled only when DEBUG is defined, so calls vanish in other builds. It throws if a Unity
    /// batch id is not found exactly once in its TsBatch, or if a mapped TsBatch names a different
    /// mesh renderer.
    /// </summary>
    [Conditional(conditionString: ("DEBUG"))]
    private void SanityCheck()
    {
        var batchCount = _unityBatchIdToTsBatchIndexLookup.Length;
        for (var i = 0; i < batchCount; i++)
        {
            var unityBatchId = i;
            var tsBatchIndex = _unityBatchIdToTsBatchIndexLookup[i];
            ref var tsBatch = ref _tsBatches.ElementRef(tsBatchIndex);
            var found = 0;
            for (var j = 0; j < tsBatch.UnityBatchLength; j++)
            {
                if (tsBatch.GetUnityBatchId(j) == unityBatchId)
                    found++;
            }
            if (found != 1)
            {
                throw new Exception("~E0");
            }

        }

        var keys = _meshRendererIndexToTsBatchIndexMap.GetUniqueKeys(Allocator.Temp, out var length);
        try
        {
            for (var i = 0; i < length; i++)
            {
                var meshRendererIndex = keys[i];
                var tsBatchIndex = _meshRendererIndexToTsBatchIndexMap[meshRendererIndex];
                if (_tsBatches.ElementRef(tsBatchIndex).MeshRendererIndex != meshRendererIndex)
                {
                    throw new Exception("~E1");
                }
            }
        }
        finally
        {
            keys.Dispose();
        }
    }

    /// <summary>
    /// Second rebuild pass. It completes the pass-one jobs, lays out and schedules static light
    /// writes, drops batches for vanished renderers, and resizes the zone-wide arrays to the total
    /// instance count. It then assigns each renderer a contiguous range and schedules one write job
    /// per static dataset subsection. Dynamic instances are recorded for later copying and their
    /// static components scheduled. The returned handle must finish before PostMaterialize runs.
    /// </summary>
    public unsafe JobHandle MaterializePass2(ShaderStateManager ssm, JobHandle dependsOn)
    {
        // ... At this point the shader state manager's evaluated shader states are ok. we can use them. However whatever mob was last evaluated would also have OnEval be called by then,
        // since we cant peek and we cant guarantee that handle being completed from whatever app domain, at least not without using TempJob timing, which would stall main
        // thread, we will use data from last frame (after we stalled this frame at least).

        ssm.GetIdInternals(out var shaderState, out _, out _);
        dependsOn.Complete();
        PlaceableManager.GetInternalPlaceableData(out var placeableData, out var assetHandles, out _);
        var staticLightLayoutCount = _staticLightLayoutSurvey.Count();

        // Only the change from none missing to some missing asks the board for updates. This
        // starts the Update polling without requesting it twice.
        if (_tempMissingPlaceableCount == 0 && _missingPlaceables.Length != 0)
            _boardPresentation.RequestUpdates(this);

        if (_lightSet == null)
            _lightSet = new PlaceableLightManager.LightSet(0, this.Owner.Name);

        _lightSet.ReInit(_staticLightSurveyTotals, _dynamicLightSurveyTotals);
        var lightLayouts = _lightSet.StaticLightLayouts;

        JobHandle staticLightsJob;
        // Each static light layout gives its prototype kind and start index. Every dataset takes
        // the next Count slots of each prototype it uses, so offsets advance across datasets. For
        // example, layouts (kind 3 at 0) and (kind 7 at 10), with set 0 using four of kind 3 and
        // set 1 using two of kind 3 and five of kind 7, give (3,4,0), then (3,2,4) and (7,5,10).
        using (var staticExtendedLayoutJh = new NativeList<JobHandle>(staticLightLayoutCount, Allocator.Temp))
        {
            using (var lightPrototypeIndices = new NativeArray<int>(lightLayouts.Length, Allocator.TempJob, NativeArrayOptions.UninitializedMemory))
            {
                using (var vOffsets = new NativeArray<int>(lightLayouts.Length, Allocator.TempJob, NativeArrayOptions.UninitializedMemory))
                {
                    for (var i = 0; i < lightLayouts.Length; i++)
                    {
                        lightPrototypeIndices.ElementRef(i) = lightLayouts[i].LightKind;
                        vOffsets.ElementRef(i) = lightLayouts[i].StartIndex;
                    }

                    var assets = AssetDb.Placeables;

                    var uniqueDataSetIndices = _staticLightLayoutSurvey.GetUniqueKeys(Allocator.TempJob, out var uniqueDataSetIndicesLength);
                    var dataSetLightStartIndex = 0;


                    try
                    {
                        for (var i = 0; i < uniqueDataSetIndicesLength; i++)
                        {
                            var currentDataSetStartIndex = dataSetLightStartIndex;
                            var dataSetIndex = uniqueDataSetIndices[i];

                            var dataSetSurveyLightPrototypes = new NativeList<PlaceableLightManager.LightSet.LightLayout>(5, Allocator.TempJob);
                            foreach (var tsLightCount in _staticLightLayoutSurvey.GetValuesForKey(dataSetIndex))
                            {
                                var lightPrototypeIndex = lightPrototypeIndices.IndexOf(tsLightCount.LightPrototypeIndex);
                                var layout = new PlaceableLightManager.LightSet.LightLayout(tsLightCount.LightPrototypeIndex, tsLightCount.Count,
                                    vOffsets[lightPrototypeIndex]);
                                dataSetSurveyLightPrototypes.Add(layout);

                                vOffsets.ElementRef(lightPrototypeIndex) += tsLightCount.Count;
                                dataSetLightStartIndex += tsLightCount.Count;
                            }

                            // Light write jobs are scheduled with no dependency, because the
                            // pass-one jobs were completed above.
                            var job = _tempDataSets[(int)dataSetIndex.PrimaryIndex]
                                .WriteStaticLightsToBatch(dataSetIndex, placeableData, assetHandles, _placeablesWithLights, assets,
                                    currentDataSetStartIndex, dataSetSurveyLightPrototypes, _lightSet, shaderState, default);
                            dataSetSurveyLightPrototypes.Dispose(job);

                            staticExtendedLayoutJh.Add(job);
                        }
                    }
                    finally
                    {
                        uniqueDataSetIndices.Dispose();
                    }
                }
            }
            staticLightsJob = JobHandle.CombineDependencies(staticExtendedLayoutJh);
        }

        // Must run before GetTsBatch so freed slots become holes that new renderers can reuse in
        // this same pass.
        RemoveUnnecessaryBatches(_meshRenderSummaries);
        var totalInstanceCount = 0;
        using (var meshRenderSummaries = _meshRenderSummaries.GetValueArray(Allocator.Temp))
        {
            for (var i = 0; i < meshRenderSummaries.Length; i++)
            {
                var count = totalInstanceCount;
                var subAssetSummary = meshRenderSummaries[i];
                totalInstanceCount = count + subAssetSummary.Count;
            }
        }

        // populate ShaderProperties
        MaybeUpdateShaderLookup(totalInstanceCount);
        JobHandle depIds;
        using (var keys = _staticMeshRendererIndexToDataSetLookup.GetUniqueKeys(Allocator.Temp, out var meshRendererIndicesLength))
        {
            _tmpJobDescriptions.Clear();
            _dynamicMeshRendererIntermediateInfo.Clear();
            _tsBatchesIndicesOrderedByZoneWideData.Clear();
            if (_tsBatchesIndicesOrderedByZoneWideData.Capacity < meshRendererIndicesLength)
                _tsBatchesIndicesOrderedByZoneWideData.Capacity = meshRendererIndicesLength;
            var dynamicInstancesIndex = 0;
            {
                // Running zone-wide offset: each renderer's range starts where the previous one
                // ended, and becomes that TsBatch's ZoneWideDataOffset.
                var runingSummaryIndex = 0;
                for (var i = 0; i < meshRendererIndicesLength; i++)
                {
                    var meshRendererIndex = keys[i];
                    var subAssetSummary = _meshRenderSummaries[meshRendererIndex];
                    var tsBatchIndex = GetTsBatch(meshRendererIndex, subAssetSummary, runingSummaryIndex);
                    _tsBatchesIndicesOrderedByZoneWideData.Add(ref tsBatchIndex);

                    var dataSetSubsecsPerMeshRendererEnumerator = _staticMeshRendererIndexToDataSetLookup.GetValuesForKey(meshRendererIndex);
                    // Static subsections fill the renderer's range from slot 0 in enumeration
                    // order, each task writing from its OutputStartOffset onward.
                    var staticInstanceIndex = 0;

                    while (dataSetSubsecsPerMeshRendererEnumerator.MoveNext())
                    {
                        var meshRendererDataSetsLayout = dataSetSubsecsPerMeshRendererEnumerator.Current;
                        var dynamicPerDataSetInstanceCount = meshRendererDataSetsLayout.StaticInstanceCount;
                        _tmpJobDescriptions.Add(new WriteBatchTaskDescription
                        {
                            DataSetIndex = meshRendererDataSetsLayout.DataSetIndex,
                            PlaceableId = meshRendererDataSetsLayout.PlaceableId,
                            LayoutsContainingPlaceable = meshRendererDataSetsLayout.LayoutSubsection,
                            MeshRendererIndex = meshRendererIndex,
                            StaticSubAssetCount = meshRendererDataSetsLayout.StaticSubAssetCount,
                            OutputStartOffset = staticInstanceIndex,
                            TsBatchInfoIndex = tsBatchIndex,
                            Identifiers = _localIdentifiersLookup.GetSubArray(runingSummaryIndex, subAssetSummary.Count),
                            Bounds = _transformedBounds.GetSubArray(runingSummaryIndex, subAssetSummary.Count),
                            VolumeMasks = _localHideVolumeMasks.GetSubArray(runingSummaryIndex, subAssetSummary.Count),
                        });
                        staticInstanceIndex += dynamicPerDataSetInstanceCount;
                    }

                    // Whatever the static subsections did not cover is dynamic and follows them.
                    // For example, Count 10 with static subsections of 3 and 4 leaves 3 dynamic
                    // instances in slots 7 to 9. These take the next 3 entries of the dynamic
                    // intermediate arrays.
                    var dynamicCount = subAssetSummary.Count - staticInstanceIndex;
                    if (dynamicCount != 0)
                    {
                        _dynamicMeshRendererIntermediateInfo.Add(new DynamicMeshRendererBatchInfo(meshRendererIndex,
                            dynamicInstancesIndex, staticInstanceIndex, dynamicCount));
                        dynamicInstancesIndex += dynamicCount;
                    }

                    runingSummaryIndex += subAssetSummary.Count;
                }

                _totalInstanceCount = totalInstanceCount;
            }


            // The pointer array is indexed by Unity batch id, matching the lookup, so the write
            // jobs can find a batch's matrix buffer through a TsBatch's stored ids.
            var batchCount = _unityBatchIdToTsBatchIndexLookup.Length;
            var matrixOutputPtrs = new NativeArray<IntPtr>(batchCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            for (var i = 0; i < batchCount; i++)

            {
                var matrixOutputPtr = _sharedBatchRendererAdapter.GetBatchMatrices(i);
                matrixOutputPtrs[i] = (IntPtr)matrixOutputPtr.GetUnsafePtr();
            }


            using (var writeMatrixTasksDeps = new NativeList<JobHandle>(meshRendererIndicesLength, Allocator.Temp))
            {
                var all = _tmpJobDescriptions.GetBufferUnsafe(out var length);
                for (var i = 0; i < length; i++)
                {
                    var writeBatchTaskDescription = all[i];
                    var dataSet = _tempDataSets[(int)writeBatchTaskDescription.DataSetIndex.PrimaryIndex];
                    var deps = dataSet.WriteAssetBatchDataUnsafely(AssetDb.Placeables, writeBatchTaskDescription.DataSetIndex, writeBatchTaskDescription.PlaceableId,
                        writeBatchTaskDescription.LayoutsContainingPlaceable, writeBatchTaskDescription.MeshRendererIndex, writeBatchTaskDescription.StaticSubAssetCount, placeableData,
                        assetHandles, shaderState, writeBatchTaskDescription.OutputStartOffset, _tsBatches, writeBatchTaskDescription.TsBatchInfoIndex, matrixOutputPtrs,
                        writeBatchTaskDescription.Identifiers, writeBatchTaskDescription.Bounds, writeBatchTaskDescription.VolumeMasks, dependsOn);
                    writeMatrixTasksDeps.Add(deps);
                }
                // The shared renderer is given this handle, so its use of the matrix buffers waits
                // for the writes.
                _rebuildBatchJob = JobHandle.CombineDependencies(writeMatrixTasksDeps);
                _sharedBatchRenderer.SetDependency(_rebuildBatchJob);
                matrixOutputPtrs.Dispose(_rebuildBatchJob);
            }


            // The dynamic arrays only grow. Entries beyond dynamicInstancesIndex are left over and
            // never read.
            if (_dynamicIntermediateMatrices.Length < dynamicInstancesIndex)
            {
                _dynamicIntermediateMatrices.ResizeUninitialized(dynamicInstancesIndex);
                _dynamicMeshRendererIdentifiers.ResizeUninitialized(dynamicInstancesIndex);
                _dynamicTransformedBounds.ResizeUninitialized(dynamicInstancesIndex);
                _dynamicVolumeMasks.ResizeUninitialized(dynamicInstancesIndex);
            }

            var span = _dynamicMeshRendererIntermediateInfo.AsArray();
            var comparer = new DynamicMeshRendererBatchInfo.Comparer();
            // The temporary copy is sized to match the info list so that CopyFrom in the dynamic
            // batching methods sees equal lengths.
            _dynamicMeshRendererIntermediateTmpCopy.ResizeUninitialized(_dynamicMeshRendererIntermediateInfo.Length);
            span.Sort(comparer);

            var smm = Owner.StateMachineManager;
            var dynamicBatchJob = BatchDynamicStaticComponents(_boardPresentation.ShaderStateManager, smm, dependsOn);

            depIds = JobHandle.CombineDependencies(_rebuildBatchJob, dynamicBatchJob, staticLightsJob);
        }

        return depIds;
    }

    /// <summary>
    /// Completes a rebuild. It copies each dynamic renderer's identifiers, bounds and masks from
    /// the dynamic arrays into its zone-wide range after the static instances, then hands the
    /// batches to the GPU state. Finally it clears the re-drop list and queues the pass-one
    /// temporaries for disposal. It reads data written by the jobs behind MaterializePass2's
    /// handle, so that handle must be complete.
    /// </summary>
    public void PostMaterialize()
    {
        NeedsRebuild = false;
        {
            var ilen = _dynamicMeshRendererIntermediateInfo.Length;
            for (var i = 0; i < ilen; i++)
            {
                var info = _dynamicMeshRendererIntermediateInfo[i];
                if (_meshRendererIndexToTsBatchIndexMap.TryGetValue(info.MeshRendererIndex, out var tsBatchIndex))
                {
                    ref var batchInfo = ref _tsBatches.ElementRef(tsBatchIndex);
                    var offset = batchInfo.ZoneWideDataOffset + info.BatchDstIndex;
                    NativeArray<PlaceableGpuIdentifier>.Copy(_dynamicMeshRendererIdentifiers, info.Offset, _localIdentifiersLookup, offset, info.Count);
                    NativeArray<Bounds>.Copy(_dynamicTransformedBounds, info.Offset, _transformedBounds, offset, info.Count);
                    // NO need to copy matrix, the job already writes to those buffers directly
                    NativeArray<ushort>.Copy(_dynamicVolumeMasks, info.Offset, _localHideVolumeMasks, offset, info.Count);
                }
            }
        }


        _zoneGpuState.SetBatches(_tsBatchesIndicesOrderedByZoneWideData, _tsBatches,
            _sharedBatchRendererAdapter, _transformedBounds, _localIdentifiersLookup, _totalInstanceCount);


        _placeablesToDropOnRebuild.Clear();
        EnqueueDisposeOfTemporariesUsedByRebuildBatches();
    }

    /// <summary>
    /// Tries to load the prototype of each missing placeable. A successful load zeroes the entry
    /// and flags a rebuild, and Update later treats the zero as found. With nothing missing, it
    /// marks the zone presented once the quiet period has passed.
    /// </summary>
    public void HandleMissingPlaceables()
    {
        int missingCount = this._missingPlaceables.Length;
        int i;
        if (missingCount != 0)
        {
            _lastTimeThereWeMissingAssets = Time.time;
            for (i = _lastMissingAssetLength; i < missingCount; i++)
            {
                NGuid placableId = this._missingPlaceables[i];
                if (SimpleSingletonBehaviour<PlaceableManager>.Instance.LoadPlaceablePrototype(null, placableId))
                {
                    _missingPlaceables[i] = default(NGuid);
                    NeedsRebuild = true;
                }
            }
        }
        else
        {
            // Fires only once, because HasPresented is never reset here, and it waits for any
            // pending rebuild. For example, assets last missing at t = 10.0 lead to presentation
            // on the first call after t = 10.6.
            if (!HasPresented && !NeedsRebuild && Time.time - _lastTimeThereWeMissingAssets > HAS_PRESENTED_TIME_THRESHOLD)
            {
                HasPresented = true;
                _boardPresentation?.NotifyOfZoneHavingPresented(this);
            }
        }
    }

    /// <summary>
    /// Schedules a full refresh of the zone-wide hide-volume masks from the current shader states,
    /// without a rebuild.
    /// </summary>
    public JobHandle OnHideVolumesUpdated(ShaderStateManager ssm, JobHandle jobHandle)
    {
        NativeArray<ShaderState> shaderState;
        NativeSharedInt counter;
        NativeFixedStack<int> reclaimedSlots;
        ssm.GetIdInternals(out shaderState, out counter, out reclaimedSlots);
        return UpdateHideVolumeMasks.Create(shaderState, _localIdentifiersLookup, _localHideVolumeMasks).Schedule(jobHandle);
    }

    /// <summary>
    /// Sets each zone-wide slot's mask to the HideVolumeState of the shader state referenced by
    /// that slot's identifier. It runs over the whole array length, not just the used instance
    /// count.
    /// </summary>
    [BurstCompile]
    private struct UpdateHideVolumeMasks : IJob
    {
        [ReadOnly]
        private NativeArray<ShaderState> _shaderState;
        [ReadOnly]
        private NativeArray<PlaceableGpuIdentifier> _localIdentifiersLookup; // buffer up to lookupbuffer_size max
        [WriteOnly]
        private NativeArray<ushort> _localHideVolumeMasks;

        public static UpdateHideVolumeMasks Create(NativeArray<ShaderState> shaderState, NativeArray<PlaceableGpuIdentifier> localIdentifiersLookup, NativeArray<ushort> localHideVolumeMasks)
        {
            return new UpdateHideVolumeMasks
            {
                _shaderState = shaderState,
                _localIdentifiersLookup = localIdentifiersLookup,
                _localHideVolumeMasks = localHideVolumeMasks,
            };
        }

        public void Execute()
        {
            // Every slot of the lookup is read; a slot beyond the current instance count holds an id
            // left over from an earlier, larger layout, or 0 (the unset state) if never written.
            var length = _localIdentifiersLookup.Length;
            for (int i = 0; i < length; i++)
            {
                var shaderStateId = this._localIdentifiersLookup.ElementReadOnlyRef(i).ShaderStateId;
                ref var shaderState = ref this._shaderState.ElementReadOnlyRef(shaderStateId);
                _localHideVolumeMasks[i] = shaderState.HideVolumeState;
            }
        }
    }
    /// <summary>
    /// Schedules the job that writes the identifiers, bounds and volume masks of dynamic instances
    /// into the dynamic arrays, which PostMaterialize later copies. It returns a default handle
    /// when there are no dynamic placeables, and combining a default handle adds no wait.
    /// </summary>
    JobHandle BatchDynamicStaticComponents(ShaderStateManager ssm, StateMachineManager smm, JobHandle dependsOn)
    {
        if (_dynamicPlaceables.Length > 0)
        {
            NativeList<PlaceableLocalAssetData> assetDatas;
            NativeList<PrivateState> privateStates;
            NativeHashMap<NGuid, PlaceableLoadState> assetHandles;
            NativeList<PlaceableAssetCollider> colliders;
            NativeSharedIntArray scriptsCounter;
            NativeHashMap<UniqueScriptId, int> nghm;
            PlaceableManager.GetInternalPlaceableData(out assetDatas, out assetHandles, out colliders);
            smm.GetInternalState(out privateStates, out scriptsCounter, out nghm);

            // Writes into the persistent temporary copy rather than passing the info list itself,
            // so the job reads a snapshot sized in MaterializePass2.
            NativeArray<DynamicMeshRendererBatchInfo> rendererMetaArray = _dynamicMeshRendererIntermediateTmpCopy;
            rendererMetaArray.CopyFrom(_dynamicMeshRendererIntermediateInfo);

            NativeSharedInt counter;
            NativeArray<ShaderState> shaderState;
            NativeFixedStack<int> reclaimedSlots;
            ssm.GetIdInternals(out shaderState, out counter, out reclaimedSlots);
            return WriteUnchangingComponentsOfDynamics.Create(
                _dynamicPlaceables,
                rendererMetaArray,
                privateStates,
                assetDatas,
                shaderState,
                _lightSet,
                _dynamicMeshRendererIdentifiers,
                _dynamicTransformedBounds,
                _dynamicVolumeMasks).Schedule(dependsOn);
        }
        return default;
    }

    /// <summary>
    /// Schedules the BatchDynamic job, which computes dynamic matrices and refills the dynamic
    /// rigid bodies, motions and velocities. The handle is stored as _rebuildBatchJob, so the next
    /// MaterializePass1 waits for it. With no dynamic placeables, the lists are still cleared so
    /// GetRigidBodyCounts reports zero, and the result is (default, false).
    /// </summary>
    public (JobHandle DependsOn, bool HasCreatures) BatchDynamicPass1(JobHandle dependsOn, ShaderStateManager ssm, StateMachineManager smm)
    {
        if (_dynamicPlaceables.Length > 0)
        {
            NativeList<PlaceableLocalAssetData> assetDatas;
            NativeList<PlaceableAssetCollider> colliders;
            NativeList<PrivateState> privateStates;
            NativeSharedIntArray scriptsCounter;
            NativeHashMap<UniqueScriptId, int> nghm;
            PlaceableManager.GetInternalPlaceableData(out assetDatas, out var assetHandles, out colliders);
            smm.GetInternalState(out privateStates, out scriptsCounter, out nghm);

            NativeArray<DynamicMeshRendererBatchInfo> rendererMetaArray = _dynamicMeshRendererIntermediateTmpCopy;
            rendererMetaArray.CopyFrom(_dynamicMeshRendererIntermediateInfo);

            _dynamicRigidBodies.Clear();
            _dynamicMotions.Clear();
            _dynamicVelocities.Clear();


            NativeSharedInt counter;
            NativeArray<ShaderState> shaderState;
            NativeFixedStack<int> reclaimedSlots;
            ssm.GetIdInternals(out shaderState, out counter, out reclaimedSlots);
            var jh = BatchDynamic.Create(
                _dynamicPlaceables,
                rendererMetaArray,
                privateStates,
                smm.Globals,
                assetDatas,
                colliders,
                shaderState,
                _dynamicIntermediateMatrices,
                _dynamicRigidBodies,
                _dynamicMotions,
                _dynamicVelocities,
                _lightSet).Schedule(dependsOn);
            // Tells the light manager about the job only when the light set has dynamic lights.
            if (_lightSet.HasDynamics)
                PlaceableLightManager.LightSet.InformOfDynamicsUpdate(jh);
            _rebuildBatchJob = jh;
            return (_rebuildBatchJob, true);
        }
        _dynamicRigidBodies.Clear();
        _dynamicMotions.Clear();
        _dynamicVelocities.Clear();
        return (default, default);
    }

    /// <summary>
    /// Copies dynamic matrices into the Unity batch buffers and the GPU state. A renderer's dynamic
    /// run can begin mid-batch and cross 500-instance boundaries. It reads the matrices
    /// BatchDynamic wrote, so that job has to have finished.
    /// </summary>
    public void BatchDynamicPass2(JobHandle dependsOn, StateMachineManager smm)
    {
        var matrixOutputReinGovt = _dynamicIntermediateMatrices.AsArray().Reinterpret<Matrix4x4>();

        var rendererMetaArray = _dynamicMeshRendererIntermediateInfo;
        int dynamicMeshRendererCount;
        {
            dynamicMeshRendererCount = rendererMetaArray.Length;
            for (var i = 0; i < dynamicMeshRendererCount; i++)
            {
                var meta = rendererMetaArray[i];
                if (_meshRendererIndexToTsBatchIndexMap.TryGetValue(meta.MeshRendererIndex, out var tsBatchIndex))
                {
                    // Calc how much the gpu batch has been toasted.
                    ref var tsBatchInfo = ref _tsBatches.ElementReadOnlyRef(tsBatchIndex);
                    // Converts the run's start within the renderer into a starting Unity batch and
                    // an offset inside it, as in GetTsBatch.
                    TsBatchInfo.CalcBatchedIndex(meta.BatchDstIndex, out var dynamicBatchStart, out var dynamicBatchMatrixStartOffset);

                    {
                        var dynamicInstanceCount = meta.Count;
                        var runCount = dynamicInstanceCount;
                        var meshRendererInstanceMatrixOffs = meta.Offset;
                        var bufferIter = dynamicBatchStart;
                        var masterBatchIndex = tsBatchInfo.ZoneWideDataOffset + meta.BatchDstIndex;
                        // Each chunk fills the current batch up to 500, and later chunks start at
                        // offset 0 in the next batch. For example, a start of 490 with 20
                        // instances copies 10 into batch 0 at 490, then 10 into batch 1 at 0.
                        // masterBatchIndex follows the same instances' zone-wide slots.
                        while (runCount > 0)
                        {
                            var unityBatchId = tsBatchInfo.GetUnityBatchId(bufferIter);
                            var batchInstanceMatrixOutputPtr = _sharedBatchRendererAdapter.GetBatchMatrices(unityBatchId);

                            var maxBatchedInstanceCount = 500 - dynamicBatchMatrixStartOffset;
                            var batchInstanceCount = math.min(runCount, maxBatchedInstanceCount);
                            NativeArray<Matrix4x4>.Copy(matrixOutputReinGovt, meshRendererInstanceMatrixOffs, batchInstanceMatrixOutputPtr,
                                dynamicBatchMatrixStartOffset, batchInstanceCount);
                            _zoneGpuState.UpdateTransforms(batchInstanceMatrixOutputPtr, dynamicBatchMatrixStartOffset, masterBatchIndex, batchInstanceCount);

                            dynamicBatchMatrixStartOffset = 0;
                            meshRendererInstanceMatrixOffs += batchInstanceCount;
                            masterBatchIndex += batchInstanceCount;
                            runCount -= batchInstanceCount;
                            bufferIter++;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Completes the static collider chain before reading its length, because those jobs append to
    /// the list.
    /// </summary>
    public void GetRigidBodyCounts(out int staticRigidBodyCount, out int dynamicRigidBodyCount)
    {
        _rebuildStaticCollidersJob.Complete();
        _rebuildStaticCollidersJob = default;
        staticRigidBodyCount = _staticRigidBodies.Length;
        dynamicRigidBodyCount = _dynamicRigidBodies.Length;
    }
    /// <summary>
    /// The caller chooses offset and slice using the counts from GetRigidBodyCounts. The job writes
    /// _staticRigidBodies.Length entries starting at offset.
    /// </summary>
    public JobHandle WriteStaticRigidBodies(NativeSlice<RigidBody> rigidBodies, int offset, JobHandle dependsOn)
    {
        return CopyRigidBodies.Create(_staticRigidBodies, rigidBodies, offset).Schedule(dependsOn);
    }

    public JobHandle WriteDynamicRigidBodies(NativeSlice<RigidBody> rigidBodies, int offset, JobHandle dependsOn)
    {
        return CopyRigidBodies.Create(_dynamicRigidBodies, rigidBodies, offset).Schedule(dependsOn);
    }

    public JobHandle WriteMotionData(NativeSlice<MotionData> motionData, NativeSlice<MotionVelocity> motionVelocities, int offset, JobHandle dependsOn)
    {
        return CopyMotions.Create(_dynamicMotions, motionData, _dynamicVelocities, motionVelocities, offset).Schedule(dependsOn);
    }


    /// <summary>
    /// Each temporary is disposed once the last batch job finishes. The two maps reset to default
    /// are the ones MaterializePass2 and PostMaterialize would otherwise still reach through
    /// fields.
    /// </summary>
    private void EnqueueDisposeOfTemporariesUsedByRebuildBatches()
    {
        _staticLightLayoutSurvey.Dispose(_rebuildBatchJob);
        _dynamicLightLayoutSurvey.Dispose(_rebuildBatchJob);
        _staticLightSurveyTotals.Dispose(_rebuildBatchJob);
        _dynamicLightSurveyTotals.Dispose(_rebuildBatchJob);
        _placeablesWithLights.Dispose(_rebuildBatchJob);
        _meshRenderSummaries.Dispose(_rebuildBatchJob);
        _staticMeshRendererIndexToDataSetLookup.Dispose(_rebuildBatchJob);

        _meshRenderSummaries = default;
        _staticMeshRendererIndexToDataSetLookup = default;
    }

    /// <summary>
    /// The fog mesher builds the mesh from the mask and later delivers it through SetFogOfWarMesh.
    /// </summary>
    public JobHandle PresentFogOfWarMask(NativeArray<ushort> fogOfWarMask, JobHandle dependsOn)
    {
        return FogMesherManager.EnqueueCreateMesh(this, fogOfWarMask, dependsOn);
    }

    /// <summary>
    /// Ignored after Dispose. The first mesh creates a GameObject at the zone's minimum corner with
    /// a filter and renderer, and later meshes replace the filter's mesh on that same object.
    /// </summary>
    public void SetFogOfWarMesh(IFogData data)
    {
        if (!_disposed)
        {
            var m = data.ToMesh();
            if (_meshFilter == null)
            {
                var gameObject = new GameObject("FoW(" + Owner.Name + ")");
                gameObject.transform.position = Owner.Bounds.min;
                _meshFilter = gameObject.AddComponent<MeshFilter>();
                var renderer = gameObject.AddComponent<MeshRenderer>();
                gameObject.layer = 13; // LayerNames.FogOfWar
                renderer.material = FogMesherManager.Instance.DummyMaterial;
            }

            _meshFilter.mesh = m;
        }
    }
    /// <summary>
    /// Copies one zone's rigid bodies into a shared destination slice starting at _dstStart. Safety
    /// checks are off on the destination, so keeping different zones' ranges from overlapping is
    /// the caller's responsibility.
    /// </summary>
    [BurstCompile]
    private struct CopyRigidBodies : IJob
    {
        [ReadOnly]
        private NativeArray<RigidBody> _src;
        [NativeDisableContainerSafetyRestriction]
        private NativeSlice<RigidBody> _dst;
        private int _dstStart;

        public static CopyRigidBodies Create(NativeArray<RigidBody> src, NativeSlice<RigidBody> dst, int dstStart)
        {
            return new CopyRigidBodies { _src = src, _dst = dst, _dstStart = dstStart };
        }

        public void Execute()
        {
            var dst = new NativeSlice<RigidBody>(_dst, _dstStart, _src.Length);
            dst.CopyFrom(_src);
        }
    }
    /// <summary>
    /// Copies motion data and velocities into shared slices at the same start index. Both slices
    /// are sized from the motion data count, so the two source lists must have the same length, as
    /// they do when BatchDynamic fills them together.
    /// </summary>
    [BurstCompile]
    private struct CopyMotions : IJob
    {
        [ReadOnly]
        private NativeArray<MotionData> _srcMotionData;
        [NativeDisableContainerSafetyRestriction]
        private NativeSlice<MotionData> _dstMotionData;
        [ReadOnly]
        private NativeArray<MotionVelocity> _srcMotionVelocities;
        [NativeDisableContainerSafetyRestriction]
        private NativeSlice<MotionVelocity> _dstMotionVelocities;
        private int _dstStart;

        public static CopyMotions Create(NativeArray<MotionData> srcMotionData, NativeSlice<MotionData> dstMotionData,
            NativeArray<MotionVelocity> srcMotionVelocities, NativeSlice<MotionVelocity> dstMotionVelocities, int dstStart)
        {
            return new CopyMotions
            {
                _srcMotionData = srcMotionData,
                _dstMotionData = dstMotionData,
                _srcMotionVelocities = srcMotionVelocities,
                _dstMotionVelocities = dstMotionVelocities,
                _dstStart = dstStart
            };
        }

        public void Execute()
        {
            var motions = new NativeSlice<MotionData>(_dstMotionData, _dstStart, _srcMotionData.Length);
            var velocities = new NativeSlice<MotionVelocity>(_dstMotionVelocities, _dstStart, _srcMotionData.Length);
            motions.CopyFrom(_srcMotionData);
            velocities.CopyFrom(_srcMotionVelocities);
        }
    }
}
