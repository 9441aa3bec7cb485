/*
 * Tracks the scene objects that display the board's GM blocks, and passes add, remove and state
 * requests on to BoardSessionManager.Board. The On… callbacks reuse a display object already
 * within 0.7 units of the block's position, or hire a new one from the pool factory. They then
 * attach the block data to it and record it. Records live in three parallel lists (objects,
 * positions, ids) that share one index, plus a hash map from id to that index. Every add, update
 * and removal must keep all four in step, and several ids may point at one shared display object.
 */
using Bounce.Singletons;
using Bounce.Unmanaged;
using static BouncePhysics;
using TaleSpire.GameMaster.Blocks;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using Bounce.ManagedCollections;
using DataModel;
using static Unity.Mathematics.math;

public partial class GmBlockManager : SimpleSingletonBehaviour<GmBlockManager>, DataModel.IGmBlockPresentation
{
    private const float MARKER_RADIUS = 0.35f;

    [SerializeField]
    private GMDataBlockBase      _prefab;
    [SerializeField]
    private Transform        _root;
    [SerializeField]
    private Transform        _pool;

    /// <summary>
    /// Maps each block id to its index in the three parallel lists; the moved entry's index is
    /// rewritten whenever a removal swaps the last entry into the gap.
    /// </summary>
    private NativeHashMap<NGuid, int> _blocksLookup;
    private NativeList<float3>     _blockPositions;
    private NativeList<NGuid>      _blockIds;

    private readonly BList<GMDataBlockBase> _blocksBases = new(100);

    private SpawnFactory<GMDataBlockBase> _factory;

    [SerializeField]
    private SerializableCollisionQueryFilter _gmOnlyQuery;

    /// <summary>
    /// Persistent five-entry buffers, allocated in OnSetupInternals and disposed in
    /// OnInstanceDestroy.
    /// </summary>
    private NativeArray<HitInfo> _hits;
    private NativeArray<RigidBody> _hitBodies;

    protected override void OnSetupInternals()
    {
        _blocksLookup = new NativeHashMap<NGuid, int>(100, Allocator.Persistent);
        _blockPositions = new NativeList<float3>(100, Allocator.Persistent);
        _blockIds = new NativeList<NGuid>(100, Allocator.Persistent);
        _factory = new SpawnFactory<GMDataBlockBase>(_prefab, _root, 20, false, _pool);
        _hits = new NativeArray<HitInfo>(5, Allocator.Persistent);
        _hitBodies = new NativeArray<RigidBody>(5, Allocator.Persistent);
    }

    protected override void OnInstanceDestroy()
    {
        if (_blocksLookup.IsCreated) {
            _blocksLookup.Dispose();
            // Resetting to a default struct makes IsCreated false, so a second call skips Dispose
            // instead of freeing the memory twice.
            _blocksLookup = new NativeHashMap<NGuid, int>();
        }

        if (_blockPositions.IsCreated) {
            _blockPositions.Dispose();
            _blockPositions = new NativeList<float3>();
        }

        if (_blockIds.IsCreated) {
            _blockIds.Dispose();
            _blockIds = new NativeList<NGuid>();
        }

        if (_hits.IsCreated) {
            _hits.Dispose();
            _hits = new NativeArray<HitInfo>();
        }

        if (_hitBodies.IsCreated) {
            _hitBodies.Dispose();
            _hitBodies = new NativeArray<RigidBody>();
        }
    }

    /// <summary>
    /// Exact lookup by id, unlike TryFindBlockBase, which matches by position.
    /// </summary>
    private bool TryGetBlockBase(NGuid id, out GMDataBlockBase blockBase)
    {
        if (_blocksLookup.TryGetValue(id, out int index)) {
            blockBase = _blocksBases[index];
            return true;
        }

        blockBase = null;
        return false;
    }

    private void AddOrUpdateBlockData(NGuid blockId, float3 blockPosition, GMDataBlockBase blockBase)
    {
        if (!TryUpdateBlocksBase(blockId, blockPosition, blockBase)) {
            // The new index is the length before the three Adds, e.g. with 3 entries the block
            // gets index 3 and each list grows to 4.
            _blocksLookup[blockId] = _blocksBases.Length;
            _blockIds.Add(blockId);
            _blocksBases.Add(blockBase);
            _blockPositions.Add(blockPosition);
        }
    }

    /// <summary>
    /// Replaces only the object and the position; the id at that index and the map entry already
    /// match.
    /// </summary>
    private bool TryUpdateBlocksBase(NGuid blockId, float3 blockPosition, GMDataBlockBase blockBase)
    {
        if (_blocksLookup.TryGetValue(blockId, out int index)) {
            _blocksBases[index] = blockBase;
            _blockPositions[index] = blockPosition;
            return true;
        }

        return false;
    }

    private bool RemoveBlockBase(NGuid blockId)
    {
        if (_blocksLookup.TryGetValue(blockId, out int index)) {
            // Swap-back removal moves the last entry into index in all three lists; with ids A, B,
            // C at 0, 1, 2, removing A leaves C, B, so the map must then say C is at 0.
            _blocksBases.RemoveAtSwapBack(index);
            _blockPositions.RemoveAtSwapBack(index);
            _blockIds.RemoveAtSwapBack(index);

            // When the removed entry was the last one nothing moved, and writing its id back would
            // leave the map pointing past the end.
            if (index != _blocksBases.Length) {
                var guid = _blockIds[index];
                _blocksLookup[guid] = index;
            }

            _ = _blocksLookup.Remove(blockId);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing when no instance exists; no display object is made here, that happens in
    /// OnGmBlockAdded.
    /// </summary>
    public static void AddAtmosphereBlock(AtmosphereBlock block)
    {
        if (HasInstance) {
            BoardSessionManager.Board.AddGmBlock(block);
        }
    }

    public static void AddCinematicBlock(CinematicBlock data)
    {
        if (HasInstance) {
            BoardSessionManager.Board.AddGmBlock(data);
        }
    }

    public void RemoveGmBlock(AtmosphereBlock block)
    {
        RemoveGmBlock(block.Id);
    }

    public void RemoveGmBlock(CinematicBlock block)
    {
        RemoveGmBlock(block.Id);
    }

    private static void RemoveGmBlock(NGuid gmBlockId)
    {
        BoardSessionManager.Board.RemoveGmBlock(gmBlockId);
    }

    public static void SetGmBlockState(GmBlock gmBlock)
    {
        BoardSessionManager.Board.SetGmBlockState(gmBlock);
    }

    /// <summary>
    /// Blocks placed within 0.7 units of an existing record share its display object; otherwise a
    /// fresh one is hired and placed at pos with no rotation.
    /// </summary>
    private GMDataBlockBase GetBlockFromBoard(float3 pos, NGuid ignoreId)
    {
        using var overlaps = new NativeArray<BoxOverlapInfo>(1, Allocator.TempJob);

        if (TryFindBlockBase(pos, ignoreId, out var blockBase))
        {
            return blockBase;
        }

        var hiredObject = _factory.HireItem();
        hiredObject.transform.SetPositionAndRotation(pos, Quaternion.identity);
        return hiredObject;
    }

    public bool TryFindBlockBase(float3 point, NGuid ignoredId, out GMDataBlockBase blockBase)
    {
        for (int i = 0, count = _blockPositions.Length; i < count; ++i)
        {
            // Comparing squared distance with 0.49 avoids a square root: a point 0.5 away gives
            // 0.25 and matches, one 0.8 away gives 0.64 and does not. The first match in list
            // order wins, and entries carrying ignoredId are skipped.
            if (math.distancesq(_blockPositions[i], point) < 0.7f * 0.7f && _blockIds[i] != ignoredId)
            {
                blockBase = _blocksBases[i];
                return true;
            }
        }

        blockBase = null;
        return false;
    }

    public void OnGmBlockAdded(AtmosphereBlock gmBlock)
    {
        GMDataBlockBase block = GetBlockFromBoard(gmBlock.Position, gmBlock.Id);
        block.AtmosphereBlock = gmBlock;
        // A repeat add of a known id lands here too and overwrites its object and position.
        AddOrUpdateBlockData(gmBlock.Id, gmBlock.Position, block);
    }

    public void OnGmBlockStateChanged(AtmosphereBlock gmBlock)
    {
        if (TryGetBlockBase(gmBlock.Id, out var block))
        {
            block.AtmosphereBlock = gmBlock;
        }
    }

    public void OnGmBlockAdded(CinematicBlock gmBlock)
    {
        GMDataBlockBase block = GetBlockFromBoard(gmBlock.Position, gmBlock.Id);
        block.CinematicBlock = gmBlock;
        AddOrUpdateBlockData(gmBlock.Id, gmBlock.Position, block);
    }

    public void OnGmBlockStateChanged(CinematicBlock gmBlock)
    {
        if (TryGetBlockBase(gmBlock.Id, out var block))
        {
            block.CinematicBlock = gmBlock;
        }
    }

    // The board's text blocks are shown as markers named by their text.
    public void OnGmBlockAdded(TextBlock gmBlock) => OnGmBlockAdded(new Marker(new MarkerGuid(gmBlock.Id), gmBlock.Position, 0f, gmBlock.Text, null));

    public void OnGmBlockStateChanged(TextBlock gmBlock) => OnGmBlockStateChanged(new Marker(new MarkerGuid(gmBlock.Id), gmBlock.Position, 0f, gmBlock.Text, null));

    public void OnGmBlockAdded(Marker marker)
    {
        NGuid id = marker.Id.Value;
        GMDataBlockBase block = GetBlockFromBoard(marker.Position, id);
        // A new MarkerBlock wraps the marker here; later state changes call Update on it instead
        // of replacing it.
        block.MarkerBlock = new MarkerBlock(marker);
        AddOrUpdateBlockData(id, marker.Position, block);
    }

    public void OnGmBlockStateChanged(Marker marker)
    {
        if (TryGetBlockBase(marker.Id.Value, out var block))
        {
            // Ids with no record are ignored.
            block.MarkerBlock.Update(marker);
        }
    }

    public void OnGmBlockRemoved(NGuid id)
    {
        if (TryGetBlockBase(id, out var block))
        {
            // The display object is told while its record still exists; the record is then dropped
            // whether or not one was found.
            block.OnBlockRemoved(id);
        }

        _ = RemoveBlockBase(id);
    }

    public void ClearAll()
    {
        // Walks the backing buffer directly; count says how many slots are in use.
        GMDataBlockBase[] buffer = _blocksBases.GetBufferUnsafe(out int count);

        for (var i = 0; i < count; ++i)
        {
            buffer[i].Release();
        }

        // All four collections are cleared together so the shared index stays consistent.
        _blocksLookup.Clear();
        _blocksBases.Clear();
        _blockIds.Clear();
        _blockPositions.Clear();
    }
}
