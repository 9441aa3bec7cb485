/*
 * Turns creature data into spawned board assets and keeps their floating name labels placed on
 * screen. Creatures reported by the add and change handlers wait in a pending map keyed by zone
 * until Update sees their zone loaded and presented; Present then spawns them into three
 * index-aligned lists: assets, name job data and head transforms. Each frame UpdateNameIndicators
 * completes the previous label jobs, gives labels to the creatures they flagged and frees the
 * labels they dropped, then schedules a find job over the heads and an apply job over the labels.
 * Emotes and faction colours reach every client through Photon RPCs that carry creature id bytes.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Bounce.ManagedCollections;
using System.Runtime.CompilerServices;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using DataModel;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Jobs;
using Debug = UnityEngine.Debug;

/// <summary>
/// Nearly all state is static and shared; the instance supplies the label factory, the text layer
/// and the Photon view for RPCs.
/// </summary>
public class CreaturePresenter : PhotonSimpleSingletonBehaviour<CreaturePresenter>
{
    /// <summary>
    /// Labels are offered only to creatures whose head lies within this distance of the camera
    /// controller position; the job compares squared distances, so 30 becomes 900.
    /// </summary>
    private const float CAMERA_NAME_RADIUS = 30f;
    /// <summary>
    /// Upper bound on the length of the label transform list, slot 0 included, so at most 299
    /// labels exist at once.
    /// </summary>
    private const int MAX_NAME_COUNT = 300;
    /// <summary>
    /// Names longer than this are cut to 39 characters plus three dots by ProcessIndicatorString.
    /// </summary>
    private const int MAX_NAME_PREVIEW_LENGTH = 40;
    /// <summary>
    /// Initial capacity of the head transform array, and the amount added each time Present finds
    /// it full.
    /// </summary>
    private const int HEAD_TRANSFORM_GROWTH_RATE = 256;
    private const float NAME_VERTICAL_FUDGE = 0.4f; // Move the name a bit lower to protect against rotated creatures.

    [SerializeField] private FactoryInspectorSetup<NameAndLinkFactoryItemBehaviour> _textFactory;
    [SerializeField] private GameObject _textLayer;

    private static bool _textLayerEnabled;
    public static bool TextLayerEnabled
    {
        get => _textLayerEnabled;
        set
        {
            // The stored flag changes only while an instance exists, so setting it with no
            // instance has no effect.
            if (_textLayerEnabled != value && HasInstance)
            {
                Instance._textLayer.SetActive(value);
                _textLayerEnabled = value;
            }
        }
    }

    /// <summary>
    /// Index i here lines up with index i of the name job data and of the head transforms;
    /// OnCreatureDeleted keeps that true with swap-back removals.
    /// </summary>
    public static IReadOnlyList<CreatureBoardAsset> AllCreatureAssets => _allCreatureAssets;
    /// <summary>
    /// Lookups by creature id and by shader state id; both are filled by Present and emptied by
    /// OnCreatureDeleted or ClearAll.
    /// </summary>
    private static readonly Dictionary<CreatureGuid, CreatureBoardAsset> _creatureAssetsMap = new Dictionary<CreatureGuid, CreatureBoardAsset>();
    private static readonly Dictionary<int, CreatureBoardAsset> _creatureAssetsByShaderIdMap = new Dictionary<int, CreatureBoardAsset>();
    private static readonly BList<CreatureBoardAsset> _allCreatureAssets = new BList<CreatureBoardAsset>(40);
    /// <summary>
    /// Read by the find job, which runs once per head, so a job index is a creature's list index.
    /// </summary>
    private static TransformAccessArray _creatureHeadHookTransforms;

    /// <summary>
    /// One entry per spawned creature: its shader state ref for the hidden test and its label slot,
    /// where 0 means no label.
    /// </summary>
    private static NativeList<CreatureNameJobData> _creatureNamesJobData;
    
    /// <summary>
    /// Handle of the last scheduled apply job, which depends on the find job; it must be completed
    /// before any list the jobs use is changed.
    /// </summary>
    private static JobHandle _indicatorJobHandle;
    /// <summary>
    /// Creatures waiting to be spawned, mapped to the zone they were last seen in; this map, not
    /// the multi-map, decides a waiting creature's current zone.
    /// </summary>
    private static NativeHashMap<CreatureGuid, short3> _pendingCreatures;
    /// <summary>
    /// Zone to waiting creatures; an entry for a creature's old zone can stay after a move, and
    /// Update ignores it because that zone no longer matches the pending map.
    /// </summary>
    private static NativeMultiHashMap<short3, CreatureGuid> _zoneToCreatures;
    /// <summary>
    /// Filled by the find job with creature list indices, which are only valid while the creature
    /// list is unchanged, so CompleteAndClearIndicatorJob empties it.
    /// </summary>
    private static NativeFixedStack<int> _indicesOfCreaturesThatNeedAnIndicator;
    /// <summary>
    /// Filled by the find job with label slots whose creature no longer wants a label; the next
    /// update reuses or releases them.
    /// </summary>
    private static NativeFixedStack<ushort> _indicesOfRemovedIndicators;
    /// <summary>
    /// Label transforms by slot; slot 0 is a null sentinel, and released slots are set to null and
    /// listed as holes.
    /// </summary>
    private static TransformAccessArray _creatureNameTransforms;
    /// <summary>
    /// Screen position per label slot, parallel to the transforms; a negative z tells the apply job
    /// to park the label off screen.
    /// </summary>
    private static NativeList<float3> _creatureNamePositions;
    /// <summary>
    /// Slots whose label was returned to the factory and that can take a newly hired label.
    /// </summary>
    private static NativeList<ushort> _nameIndicatorHoles;

    private BoardSyncManager _boardSyncManager;

    protected override void OnSetupInternals()
    {
        _pendingCreatures = new NativeHashMap<CreatureGuid, short3>(64, Allocator.Persistent);
        _zoneToCreatures = new NativeMultiHashMap<short3, CreatureGuid>(32, Allocator.Persistent);
        _creatureNamesJobData = new NativeList<CreatureNameJobData>(64, Allocator.Persistent);
        _creatureHeadHookTransforms = new TransformAccessArray(HEAD_TRANSFORM_GROWTH_RATE);
        _indicesOfCreaturesThatNeedAnIndicator = new NativeFixedStack<int>(1000, Allocator.Persistent);
        _indicesOfRemovedIndicators = new NativeFixedStack<ushort>(MAX_NAME_COUNT, Allocator.Persistent);
        _creatureNameTransforms = new TransformAccessArray(MAX_NAME_COUNT);
        _creatureNamePositions = new NativeList<float3>(MAX_NAME_COUNT, Allocator.Persistent);
        _nameIndicatorHoles = new NativeList<ushort>(64, Allocator.Persistent);

        // Slot 0 is reserved so a NameTransformIndex of 0 can mean no label; both lists get it
        // together to keep their slots aligned.
        _creatureNameTransforms.Add(null);
        _creatureNamePositions.Add(default);
        
        // Matches the layer to the stored flag, since the setter only acts on an existing
        // instance.
        _textLayer.SetActive(_textLayerEnabled);
    }

    protected override void OnInstanceSetup()
    {
        _boardSyncManager = BoardSyncManager.Instance;
    }

    protected override void OnInstanceDestroy()
    {
        // The jobs hold these containers, so they must finish before disposal; each field is then
        // reset to default.
        CompleteAndClearIndicatorJob();

        _creatureNamesJobData.Dispose();
        _creatureHeadHookTransforms.Dispose();
        _pendingCreatures.Dispose();
        _zoneToCreatures.Dispose();
        _indicesOfCreaturesThatNeedAnIndicator.Dispose();
        _indicesOfRemovedIndicators.Dispose();
        _creatureNameTransforms.Dispose();
        _creatureNamePositions.Dispose();
        _nameIndicatorHoles.Dispose();

        _creatureNamesJobData = default;
        _creatureHeadHookTransforms = default;
        _pendingCreatures = default;
        _zoneToCreatures = default;
        _indicesOfCreaturesThatNeedAnIndicator = default;
        _indicesOfRemovedIndicators = default;
        _creatureNameTransforms = default;
        _creatureNamePositions = default;
        _nameIndicatorHoles = default;
    }

    public void ClearAll()
    {
        // Every spawned asset is deleted locally without syncing, before the bookkeeping that
        // refers to them is cleared.
        CreatureBoardAsset[] buf = _allCreatureAssets.GetBufferUnsafe(out int count);
        for (int i = 0; i < count; ++i)
            buf[i].PerformDeleteAssetNoSync();
        
        // Completed before clearing because the jobs read and write these lists.
        CompleteAndClearIndicatorJob();
        
        _allCreatureAssets.Clear();
        _creatureNamesJobData.Clear();
        _creatureAssetsMap.Clear();
        _creatureAssetsByShaderIdMap.Clear();
        _indicesOfCreaturesThatNeedAnIndicator.Clear();
        _indicesOfRemovedIndicators.Clear();
        // The head array is rebuilt rather than cleared, back to its initial capacity.
        _creatureHeadHookTransforms.Dispose();
        _creatureHeadHookTransforms = new TransformAccessArray(HEAD_TRANSFORM_GROWTH_RATE);

        _textFactory.ClearAll();
        _creatureNameTransforms.Dispose();
        _creatureNameTransforms = new TransformAccessArray(64);
        _creatureNamePositions.Clear();
        // Restores the slot 0 sentinel removed by the rebuild and clear.
        _creatureNameTransforms.Add(null);
        _creatureNamePositions.Add(default);
        _nameIndicatorHoles.Clear();
    }

    public static bool TryGetAsset(CreatureGuid id, out CreatureBoardAsset creatureAsset) => _creatureAssetsMap.TryGetValue(id, out creatureAsset);
    public static bool TryGetAsset(int shaderStateId, out CreatureBoardAsset creatureBoardAsset) => _creatureAssetsByShaderIdMap.TryGetValue(shaderStateId, out creatureBoardAsset);

    /// <summary>
    /// Needs a loaded board; maps the unique id to its current creature data, then that creature id
    /// to a spawned asset, and otherwise returns false with null.
    /// </summary>
    private static bool TryGetUniqueAsset(UniqueCreatureGuid uniqueId, out CreatureBoardAsset creatureAsset)
    {
        if (BoardSessionManager.Board != null && CreatureManager.TryGetUniqueCreatureData(uniqueId, out CreatureDataV2 uniqueData))
            return _creatureAssetsMap.TryGetValue(uniqueData.CreatureId, out creatureAsset);

        creatureAsset = null;
        return false;
    }

    /// <summary>
    /// Spawns an asset, appends it to the end of the three aligned lists, registers it in both
    /// lookups and takes it out of the pending map.
    /// </summary>
    private static void Present(in CreatureDataV2 data, ShaderStateRef shaderRef, float time)
    {
        // The current length is the index the new asset will take once added below.
        var asset = CreatureBoardAsset.Spawn(data, shaderRef, _allCreatureAssets.Length);
        if (asset == null)
        {
            SystemMessage.SendSystemMessage("Error", "Creature spawn failed");
            return;
        }

        // Finishes the label jobs and drops their creature indices before the lists they index
        // grow.
        CompleteAndClearIndicatorJob();
        
        _allCreatureAssets.Add(asset);
        _creatureNamesJobData.Add(new CreatureNameJobData(shaderRef));

        int headCapacity = _creatureHeadHookTransforms.capacity;
        // Example: 256 heads at capacity 256 gives a new array of capacity 512. The new asset is
        // already in the asset list, so re-adding every head in list order restores all 257 heads
        // with head i matching asset i.
        if (_creatureHeadHookTransforms.length == headCapacity)
        {
            // We messed up and used too many heads!
            _creatureHeadHookTransforms.Dispose();
            _creatureHeadHookTransforms = new TransformAccessArray(headCapacity + HEAD_TRANSFORM_GROWTH_RATE);
            
            // But we can't dump the whole collection as it will mess up the indices so we manually add every head to the new collection.
            CreatureBoardAsset[] buf = _allCreatureAssets.GetBufferUnsafe(out int count);
            for (int i = 0; i < count; ++i)
                _creatureHeadHookTransforms.Add(buf[i].HookHead);
        }
        else
        {
            _creatureHeadHookTransforms.Add(asset.HookHead);
        }
        
        // Indexer assignment, so a repeated creature id or shader id replaces the earlier entry.
        _creatureAssetsMap[data.CreatureId] = asset;
        _creatureAssetsByShaderIdMap[shaderRef.Id] = asset;
        
        asset.GetComponent<CreatureBoardAsset>().JumpTo(data.Position);

        // Any zone multi-map entry stays; Update skips it because the creature is no longer
        // pending.
        _pendingCreatures.Remove(data.CreatureId);
    }

    /// <summary>
    /// Spawns waiting creatures whose zones are ready, then runs the label update, which happens
    /// every frame even outside a board.
    /// </summary>
    private void Update()
    {
        if (BoardSessionManager.InBoard)
        {
            Board board = BoardSessionManager.Board;
            if (board != null && _boardSyncManager != null && !_zoneToCreatures.IsEmpty)
            {
                using NativeArray<short3> zoneKeys = _zoneToCreatures.GetKeyArray(Allocator.TempJob);    
                using var keysToRemove = new NativeList<short3>(1, Allocator.Temp);
                for (int i = zoneKeys.Length - 1 ; i >= 0 ; --i) // Backwards in case we remove some items.
                {
                    short3 zoneCoord = zoneKeys[i];
                    if (_boardSyncManager.IsAreaLoaded(zoneCoord))
                    {
                        // A zone is ready when its area is loaded and either the board has no zone
                        // there or the zone has finished presenting; otherwise its creatures wait
                        // for a later frame.
                        if (!board.TryGetZone(zoneCoord, out Zone zone) || (zone.IsPresenting && zone.Presentation.HasPresented))
                        {
                            using (NativeMultiHashMap<short3, CreatureGuid>.Enumerator multiMapEnumerator = _zoneToCreatures.GetValuesForKey(zoneCoord))
                            {
                                while (multiMapEnumerator.MoveNext())
                                {
                                    CreatureGuid creatureId = multiMapEnumerator.Current;
                                    
                                    // If they're still pending in this zone and have a shader state attached, present!
                                    if (_pendingCreatures.TryGetValue(creatureId, out short3 shaderZoneCoord)
                                        && shaderZoneCoord == zoneCoord
                                        && CreatureManager.TryGetCreatureDataAndShaderState(creatureId, out CreatureDataV2 data, out ShaderStateRef shaderRef))
                                    {
                                        Present(data, shaderRef, board.Time);
                                    }
                                }
                                
                                // The zone key is removed after one pass whatever happened to each
                                // of its creatures.
                                keysToRemove.Add(zoneCoord);
                            }
                        }
                    }
                }

                int count = keysToRemove.Length;
                for (int i = 0 ; i < count ; ++i)
                    _zoneToCreatures.Remove(keysToRemove[i]);
            }
        }

        UpdateNameIndicators(ActiveCameraManager.ActiveCamera);
    }

    /// <summary>
    /// A unique creature that is already spawned is moved and dropped from half a unit above its
    /// position instead of being spawned again. Otherwise an id with no asset is queued under the
    /// zone of its position; TryAdd ignores an id already pending, so the multi-map gets no
    /// duplicate.
    /// </summary>
    public static void OnCreatureAdded(in CreatureDataV2 creatureData)
    {
        CreatureDataV2 data = creatureData;
        if (data.IsUnique && TryGetUniqueAsset(creatureData.UniqueId, out CreatureBoardAsset asset))
        {
            asset.JumpTo(creatureData.Position);
            asset.Drop(creatureData.Position, creatureData.Position.y + 0.5f);
        }
        else if (!_creatureAssetsMap.ContainsKey(creatureData.CreatureId)) // if we've already got the asset then it must be pending presentation.
        {
            short3 zoneCoord = BoardMath.PosToZoneCoord(creatureData.Position);
            if (_pendingCreatures.TryAdd(creatureData.CreatureId, zoneCoord))
                _zoneToCreatures.Add(zoneCoord, creatureData.CreatureId);
        }
    }

    /// <summary>
    /// For a spawned creature, a teleport moves and rotates it at once and restarts its shader
    /// drop-in from the board time before the creature sees the new data; a waiting creature only
    /// has its zone updated.
    /// </summary>
    public static void OnCreatureDataChanged(in CreatureDataV2 creatureData, bool teleport)
    {
        if (TryGetAsset(creatureData.CreatureId, out CreatureBoardAsset asset))
        {
            if (teleport)
            {
                Quaternion q = Quaternion.Euler(creatureData.Rotation.ToEulerDegrees());
                TeleportCreature(asset, creatureData.Position, q);

                Board board = BoardSessionManager.Board;
                if (board != null)
                    ShaderState.ResetDropInTime(ref asset.ShaderStateRef.RefToState(), board.Time);
            }

            asset.Creature.OnCreatureDataChanged(in creatureData);
        }
        // It's ok to move an entity before presentation, so update the zone map if necessary
        else if (_pendingCreatures.TryGetValue(creatureData.CreatureId, out short3 oldZoneCoord))
        {
            short3 newZoneCoord = BoardMath.PosToZoneCoord(creatureData.Position);
            // Only the new zone gets an entry; the old zone's entry stays but no longer matches
            // the pending map, so Update skips it there.
            if (newZoneCoord != oldZoneCoord)
            {
                _pendingCreatures[creatureData.CreatureId] = newZoneCoord;
                _zoneToCreatures.Add(newZoneCoord, creatureData.CreatureId);
            }
        }
    }

    /// <summary>
    /// Releases the asset from board tools, unregisters its shader id, deletes it locally, then
    /// frees its label slot and removes it from the aligned lists. The pending entry is removed in
    /// every case, so a creature deleted before spawning is never spawned.
    /// </summary>
    public static void OnCreatureDeleted(in CreatureGuid creatureId)
    {
        if (TryGetAsset(creatureId, out CreatureBoardAsset asset))
        {
            BoardToolManager.ReleaseCreatureBoardAsset(asset);
            _creatureAssetsByShaderIdMap.Remove(asset.ShaderStateRef.Id);
            asset.PerformDeleteAssetNoSync();

            int index = FindIndexOfAsset(creatureId);
            if (index != -1)
            {
                // Needed before touching the label slot and the lists, which the jobs use and
                // whose creature indices are about to shift.
                CompleteAndClearIndicatorJob();

                ushort nameIndex = _creatureNamesJobData[index].NameTransformIndex;
                // Slot 0 is the sentinel, so the creature had no label.
                if (nameIndex != 0)
                {
                    Transform text = _creatureNameTransforms[nameIndex];
                    if (text != null)
                        text.GetComponent<NameAndLinkFactoryItemBehaviour>().ForceReturnToFactory();

                    _creatureNameTransforms[nameIndex] = null;
                    // The freed slot becomes a hole for a later label.
                    _nameIndicatorHoles.Add(nameIndex);
                }
                
                // Swap-back removal on all three lists moves the last creature into this index;
                // with 5 creatures, deleting index 1 moves the one at 4 to 1, and the lists stay
                // aligned.
                _allCreatureAssets.RemoveAtSwapBack(index);
                _creatureNamesJobData.RemoveAtSwapBack(index);
                _creatureHeadHookTransforms.RemoveAtSwapBack(index);
                
                // When the removed entry was last nothing moved; otherwise the moved asset learns
                // its new index, which UpdateIndicator uses for its lookup.
                if (_allCreatureAssets.Length != index)
                    _allCreatureAssets[index].UpdateAssetIndex(index);
            }
            
            _creatureAssetsMap.Remove(creatureId);
        }

        _pendingCreatures.Remove(creatureId);
    }

    /// <summary>
    /// Linear scan by creature id, returning -1 when absent.
    /// </summary>
    private static int FindIndexOfAsset(in CreatureGuid creatureId)
    {
        CreatureBoardAsset[] buf = _allCreatureAssets.GetBufferUnsafe(out int count);
        for (int i = 0; i < count; ++i)
            if (buf[i].CreatureId == creatureId)
                return i;

        return -1;
    }

    public static void OnCreatureAttack(CreatureGuid attackerId, float3 attackerPosition, CreatureGuid victimId, float3 victimPosition)
    {
        if (TryGetAsset(attackerId, out CreatureBoardAsset attacker))
            attacker.Creature.Attack(victimId, victimPosition);
    }

    public static void OnVisibilityChanged(int shaderStateId)
    {
        if (_creatureAssetsByShaderIdMap.TryGetValue(shaderStateId, out CreatureBoardAsset asset))
            asset.Creature.OnVisibilityChanged();
    }

    /// <summary>
    /// The generic constraint lets a struct visitor be called without boxing; the visitor is passed
    /// by value, so a struct visitor's changes stay in this copy.
    /// </summary>
    public static void VisitAllCreatures<T>(T visitor) where T : ICreatureAssetVisitor
    {
        CreatureBoardAsset[] buf = _allCreatureAssets.GetBufferUnsafe(out int count);
        for (int i = 0; i < count; ++i)
            visitor.Visit(buf[i]);
    }

    /// <summary>
    /// Picks the asset up, places it, drops it at its own height and forces its rotation to settle,
    /// in that order; the overloads below add a rotation step between placing and dropping.
    /// </summary>
    public static void TeleportCreature(CreatureBoardAsset asset, float3 position)
    {
        asset.Pickup();
        asset.JumpTo(position);
        asset.Drop(position, position.y);
        asset.ForceFixRotation();
    }

    public static void TeleportCreature(CreatureBoardAsset asset, float3 position, quaternion rotation)
    {
        asset.Pickup();
        asset.JumpTo(position);
        asset.JumpRotation(rotation);
        asset.Drop(position, position.y);
        asset.ForceFixRotation();
    }

    public static void TeleportAndFaceCreature(CreatureBoardAsset asset, float3 position, float3 lookAt)
    {
        asset.Pickup();
        asset.JumpTo(position);
        asset.JumpRotationTowards(lookAt);
        asset.Drop(position, position.y);
        asset.ForceFixRotation();
    }

    /// <summary>
    /// Only the creature id is sent; each receiver resolves it to its own spawned asset.
    /// </summary>
    private static byte[] SerializeCreature(Creature creature) => NativeHelpers.UnmanagedToByteArray(creature.CreatureId);

    /// <summary>
    /// Returns null when this client has no spawned asset for the id, and the RPC handlers then do
    /// nothing.
    /// </summary>
    private static Creature DeserializeCreature(byte[] serializedCreatureGuid)
    {
        TryGetAsset(NativeHelpers.ByteArrayToUnmanaged<CreatureGuid>(serializedCreatureGuid), out CreatureBoardAsset asset);
        return asset?.Creature;
    }

    public static void SyncFactionColor(Creature creature, Color color)
    {
        byte[] serializedCreature = SerializeCreature(creature);
        // Alpha is dropped; only RGB travels in the RPC.
        Vector3 colorXYZ = new Vector3(color.r, color.g, color.b);
        // Sent to all targets, so the sending client also applies the colour through the same RPC.
        Instance.photonView.RPC("RPC_SyncFactionColor", PhotonTargets.All, serializedCreature, colorXYZ);
    }

    [PunRPC]
    protected void RPC_SyncFactionColor(byte[] serializedCreatureGuid, Vector3 colorXYZ)
    {
        DeserializeCreature(serializedCreatureGuid)?.RPC_SyncFactionColor(colorXYZ);
    }

    public static void StartEmote(Creature creature, string text)
    {
        byte[] serializedCreature = SerializeCreature(creature);
        Instance.photonView.RPC("RPC_StartEmote", PhotonTargets.All, serializedCreature, text);
    }

    [PunRPC]
    protected void RPC_StartEmote(byte[] serializedCreatureGuid, string text)
    {
        Creature creature = DeserializeCreature(serializedCreatureGuid);
        if (creature != null)
            creature.RPC_StartEmote(text);
    }

    public static void StartEmoteTarget(Creature creature, Creature target, string text)
    {
        byte[] serializedCreature = SerializeCreature(creature);
        byte[] serializedTarget = SerializeCreature(target);
        // Both ids travel so each client can set the target after starting the emote.
        Instance.photonView.RPC("RPC_StartEmoteTarget", PhotonTargets.All, serializedCreature, serializedTarget, text);
    }

    [PunRPC]
    protected void RPC_StartEmoteTarget(byte[] serializedCreatureGuid, byte[] serializedTargetCreatureGuid, string text)
    {
        Creature creature = DeserializeCreature(serializedCreatureGuid);
        if (creature != null)
        {
            creature.RPC_StartEmote(text);
            // The target is set only when it is also spawned on this client; the emote runs either
            // way.
            Creature target = DeserializeCreature(serializedTargetCreatureGuid);
            if (target != null)
                creature.TargetCreature = target.CreatureId;
        }
    }

    /// <summary>
    /// Finishes both jobs and empties the creature index stack, whose indices are about to go
    /// stale; the removed-label stack is kept.
    /// </summary>
    private static void CompleteAndClearIndicatorJob()
    {
        _indicatorJobHandle.Complete();
        _indicatorJobHandle = default;
        _indicesOfCreaturesThatNeedAnIndicator.Clear();
    }
    
    // Schedule a job to examine each creature asset and return their index if they are a valid
    // candidate for a name indicator.
    private static void UpdateNameIndicators(Camera camera)
    {
        // If we call update twice without hitting LateUpdate this will be a no-op
        _indicatorJobHandle.Complete();
        _indicatorJobHandle = default;

        FactoryInspectorSetup<NameAndLinkFactoryItemBehaviour> textFactory = CreaturePresenter.Instance._textFactory;

        JobHandle jobHandle;

        // First assign indicators to the creatures found by the previous job, then return
        // any stale indicators to the factory.
        using (var removedIndicatorStackPopper = _indicesOfRemovedIndicators.GetParallelPopper())
        using (var indicatorStackPopper = _indicesOfCreaturesThatNeedAnIndicator.GetParallelPopper())
        {
            // Each creature flagged last frame gets, in order of preference, a label just dropped
            // by another creature, a hole slot with a newly hired label, or a new slot at the end
            // while under MAX_NAME_COUNT; past that it gets none this frame.
            while (indicatorStackPopper.TryPop(out int creatureIndex))
            {
                CreatureBoardAsset creatureAsset = _allCreatureAssets[creatureIndex];
                if (removedIndicatorStackPopper.TryPop(out ushort freedNameIndex))
                {
                    // We have a now unused indicator transform, we can use it
                    Transform text = _creatureNameTransforms[freedNameIndex];
                    UpdateIndicator(creatureAsset, text);
                    // The reused transform keeps its slot, so only the creature's slot index
                    // changes; its screen position is written by the next find job.
                    _creatureNamesJobData.ElementRef(creatureIndex).NameTransformIndex = freedNameIndex;
                }
                else if (_nameIndicatorHoles.TryPop(out ushort holeIndex))
                {
                    // We have a hole that we can use
                    NameAndLinkFactoryItemBehaviour text = textFactory.Hire(true);
                    Transform textTransform = text.transform;
                    _creatureNameTransforms[holeIndex] = textTransform;
                    UpdateIndicator(creatureAsset, textTransform);
                    _creatureNamesJobData.ElementRef(creatureIndex).NameTransformIndex = holeIndex;
                }
                else if (_creatureNameTransforms.length < MAX_NAME_COUNT)
                {
                    // We don't have any stale or hole name indicators, but since we haven't
                    // saturated our limit we can create a new one
                    NameAndLinkFactoryItemBehaviour name = textFactory.Hire(true);
                    // The new slot is the current length: with the sentinel and 4 labels it is 5.
                    // A position entry is added too, so the two lists stay parallel.
                    var nameIndex = (ushort) _creatureNameTransforms.length;
                    Transform text = name.transform;
                    _creatureNameTransforms.Add(text);
                    _creatureNamePositions.Add(float3.zero);

                    UpdateIndicator(creatureAsset, text);
                    _creatureNamesJobData.ElementRef(creatureIndex).NameTransformIndex = nameIndex;
                }
            }
            // Dropped labels that no creature reused go back to the factory, and their slots
            // become holes.
            while (removedIndicatorStackPopper.TryPop(out ushort staleIndex))
            {
                NameAndLinkFactoryItemBehaviour name = _creatureNameTransforms[staleIndex].GetComponent<NameAndLinkFactoryItemBehaviour>();
                name.ForceReturnToFactory();
                _creatureNameTransforms[staleIndex] = null;
                _creatureNamePositions[staleIndex] = float3.zero;
                _nameIndicatorHoles.Add(staleIndex);
            }
        }
        
        // Anything left, such as creatures refused at the limit, is discarded; the next find job
        // flags them again if they still want a label.
        _indicesOfCreaturesThatNeedAnIndicator.Clear();
        _indicesOfRemovedIndicators.Clear();
    
        // The pushers are released through the job chain once the find job is done.
        var creaturesThatNeedAnIndicatorPusher = _indicesOfCreaturesThatNeedAnIndicator.GetParallelPusher();
        var indicesOfRemovedNameIndicatorPusher = _indicesOfRemovedIndicators.GetParallelPusher();

        // Scheduled over the head transforms, so each job index is a creature list index.
        jobHandle = FindCreaturesWhichNeedIndicatorsJob.Create(
            new bmath.CameraJobData(camera),
            CameraController.ControllerPosition,
            CAMERA_NAME_RADIUS,
            LocalClient.IsInGmMode,
            _creatureNamesJobData,
            creaturesThatNeedAnIndicatorPusher,
            indicesOfRemovedNameIndicatorPusher,
            _creatureNamePositions
        ).Schedule(_creatureHeadHookTransforms);

        jobHandle = creaturesThatNeedAnIndicatorPusher.Dispose(jobHandle);
        jobHandle = indicesOfRemovedNameIndicatorPusher.Dispose(jobHandle);

        // The apply job runs after the find job, over the label transforms by slot; its handle is
        // completed at the start of the next call or before any list change.
        _indicatorJobHandle = ApplyNamePositionsJob.Create(_creatureNamePositions).Schedule(_creatureNameTransforms, jobHandle);
    }

    /// <summary>
    /// Refreshes a creature's label text when it has one; AssetIndex must match its place in the
    /// list, which Present and OnCreatureDeleted maintain.
    /// </summary>
    public static void UpdateIndicator(CreatureBoardAsset creatureBoardAsset)
    {
        ushort nameTransformIndex = _creatureNamesJobData[creatureBoardAsset.AssetIndex].NameTransformIndex;
        if (nameTransformIndex != 0)
            UpdateIndicator(creatureBoardAsset, _creatureNameTransforms[nameTransformIndex]);
    }

    private static void UpdateIndicator(CreatureBoardAsset creatureBoardAsset, Transform text)
    {
        UpdateIndicator(creatureBoardAsset, text.GetComponent<NameAndLinkFactoryItemBehaviour>());
    }

    /// <summary>
    /// The label shows the shortened name and whether the creature has a link.
    /// </summary>
    private static void UpdateIndicator(CreatureBoardAsset creatureBoardAsset, NameAndLinkFactoryItemBehaviour textItem)
    {
        Creature creature = creatureBoardAsset.Creature;
        string name = creature.Name;
        bool hasLink = creature.Link != null;
        string processedName = ProcessIndicatorString(name);
        textItem.Set(processedName, hasLink);
    }

    private static string ProcessIndicatorString(string str)
    {
        // Null stays null; up to 40 characters are only trimmed; longer names keep their first 39
        // characters, trimmed, plus three dots, so a 50-character name becomes at most 42
        // characters.
        return str == null ? null : str.Length <= MAX_NAME_PREVIEW_LENGTH ? str.Trim() : str.Substring(0, MAX_NAME_PREVIEW_LENGTH - 1).Trim() + "...";
    }

    [BurstCompile]
    private struct FindCreaturesWhichNeedIndicatorsJob : IJobParallelForTransform
    {
        private bmath.CameraJobData _camera;
        private float3 _center;
        private float _radiusSq;
        private bool _inGmMode;
        [ReadOnly] private NativeList<CreatureNameJobData> _creatureNameData;
        
        private NativeFixedStack<int>.ParallelPusher _indicesThatNeedAnIndicator;
        private NativeFixedStack<ushort>.ParallelPusher _indicesOfIndicatorsThatWereRemoved;
        /// <summary>
        /// Writes go to the label slot stored in the creature's data, not to the job index, so the
        /// usual parallel-for write restriction is lifted.
        /// </summary>
        [NativeDisableParallelForRestriction] private NativeList<float3> _namePositions;
        
        public static FindCreaturesWhichNeedIndicatorsJob Create(
            bmath.CameraJobData camera,
            float3 center,
            float radius,
            bool inGmMode,
            NativeList<CreatureNameJobData> creatureNameData,
            NativeFixedStack<int>.ParallelPusher shaderIdsThatNeedAnIndicator,
            NativeFixedStack<ushort>.ParallelPusher indicesOfRemovedIndicators,
            NativeList<float3> creatureNamePositions)
        {
            return new FindCreaturesWhichNeedIndicatorsJob
            {
                _camera = camera,
                _center = center,
                _radiusSq = radius * radius,
                _inGmMode = inGmMode,
                _creatureNameData = creatureNameData,
                _indicesThatNeedAnIndicator = shaderIdsThatNeedAnIndicator,
                _indicesOfIndicatorsThatWereRemoved = indicesOfRemovedIndicators,
                _namePositions = creatureNamePositions,
            };
        }

        /// <summary>
        /// A creature wants a label while its head is within the radius of the center, in front
        /// of the camera and on screen, and, outside GM mode, not hidden. One that wants a label
        /// and has none is pushed for the main thread to give one; one that has a label writes its
        /// screen position there, or gives the label up and marks it hidden with a negative z.
        /// </summary>
        public void Execute(int index, TransformAccess transform)
        {
            CreatureNameJobData nameData = _creatureNameData[index];
            bool wantsIndicator = false;

            float3 screenPosition = default;
            // An invalid transform leaves wantsIndicator false, so any label it holds is given up.
            if (transform.isValid)
            {
                float3 position = transform.position;
                screenPosition = bmath.ConvertWorldToScreenCoordinates(in _camera, in position);
                // Every test must pass: squared distance, positive depth, pixel bounds including
                // the width and height, then visibility, where an invalid shader state counts as
                // visible.
                wantsIndicator = math.distancesq(position, _center) <= _radiusSq
                                 && screenPosition.z > 0f
                                 && screenPosition.x >= 0f && screenPosition.x <= _camera.PixelWidth
                                 && screenPosition.y >= 0f && screenPosition.y <= _camera.PixelHeight
                                 && (_inGmMode || !nameData.ShaderStateRef.IsValid || !nameData.ShaderStateRef.State.IsHidden);
            }

            if (wantsIndicator)
            {
                if (nameData.NameTransformIndex == 0)
                    _indicesThatNeedAnIndicator.Push(index);
                else
                    _namePositions[nameData.NameTransformIndex] = screenPosition;
            }
            else if (nameData.NameTransformIndex != 0)
            {
                _indicesOfIndicatorsThatWereRemoved.Push(nameData.NameTransformIndex);
                // The negative z makes ApplyNamePositionsJob park the label off screen until the
                // main thread reuses or releases it.
                _namePositions[nameData.NameTransformIndex] = new float3(0f, 0f, -1f);
            }
        }
    }

    /// <summary>
    /// Moves each label transform to the screen position stored for its slot; the null transform in
    /// slot 0 is invalid and skipped.
    /// </summary>
    private struct ApplyNamePositionsJob : IJobParallelForTransform
    {
        [ReadOnly] private NativeList<float3> _namePositions;

        public static ApplyNamePositionsJob Create(NativeList<float3> creatureNamePositions) => new ApplyNamePositionsJob {_namePositions = creatureNamePositions};

        public void Execute(int index, TransformAccess transform)
        {
            if (transform.isValid)
            {
                (float x, float y, float z) = _namePositions[index];
                transform.position = z < 0f ? new float3(0f, -1000f, 0f) : new float3(x, y, 0f); // if z is -1 then they're also a 'ShouldNotHaveIndicator'.  We move ones that are hidden off screen for performance.
            }
        }
    }

    /// <summary>
    /// Per-creature data read by the find job; the main thread changes NameTransformIndex in place
    /// through ElementRef.
    /// </summary>
    private struct CreatureNameJobData
    {
        public readonly ShaderStateRef ShaderStateRef;
        public ushort NameTransformIndex;

        public CreatureNameJobData(ShaderStateRef shaderStateRef)
        {
            ShaderStateRef = shaderStateRef;
            NameTransformIndex = 0;
        }
    }
}
