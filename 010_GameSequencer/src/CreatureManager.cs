/*
 * Keeps every creature of the loaded board in static state shared by all members. That state is a
 * CreatureDataV2 list with an id-to-index map, per-creature shader state refs, owner sets kept in
 * both directions, and cached line-of-sight results. Local edits go through Send, which applies
 * them with Change and AddOrUpdate and then broadcasts a CreatureDataOp; ops from other clients
 * arrive in the OnOp overloads. Edits to non-unique creatures mark the board dirty, and Update
 * queues an upload of the collated data once the save timer runs out. Unique creatures also mirror
 * each edit to a backend call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bounce.BlobAssets;
using Bounce.ManagedCollections;
using Bounce.Mathematics;
using Bounce.Singletons;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using NetMiniZ;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using static BrSerialize;

/// <summary>
/// Keeps the creatures of the current board: their data, their owners and their shader states.
/// Every change goes to the other clients as a board op and comes back to all of them through
/// OnOp; the creature presenter shows what is kept here. Non-unique creatures are saved to the
/// backend as one collated file; unique creatures live in the campaign and are saved through the
/// backend's unique creature requests.
/// </summary>
public class CreatureManager : SimpleSingletonBehaviour<CreatureManager>, ICreaturePresentation, IExternalSyncDataProvider,
    IExternalOpReceiver<CreatureDataOp>, IExternalOpReceiver<DeleteCreatureOp>, IExternalOpReceiver<CreatureOwnerOp>, IExternalOpReceiver<AttackCreatureOp>
{
    /// <summary>
    /// Written first in every non-unique creature file; the collated layout that follows is
    /// CreatureSerializationV2's.
    /// </summary>
    private const ushort CREATURE_FILE_VERSION = 2;
    /// <summary>
    /// Seconds of quiet before a save. SetRequiresSync moves the deadline to Time.time + 30 on
    /// every call, so changes at t = 10 and t = 35 push the save past t = 65.
    /// </summary>
    private const float SAVE_CHANGES_FREQ = 30f;

    [SerializeField] private AssetLoaderData _defaultCreatureBase = AssetLoaderData.CreateDummy();
    /// <summary>
    /// Built on first request from _defaultCreatureBase with a persistent allocator, and disposed
    /// in OnInstanceDestroy.
    /// </summary>
    private static BlobAssetReference<AssetLoaderData.Packed> _defaultCreatureBaseBlob;

    /// <summary>
    /// Order is not stable, because a deletion moves the last creature into the freed slot.
    /// </summary>
    private static readonly BList<CreatureDataV2> _creatures = new BList<CreatureDataV2>(64);
    /// <summary>
    /// Must hold each creature's current index in _creatures; every add and every swap-back removal
    /// updates it.
    /// </summary>
    private static readonly Dictionary<CreatureGuid, int> _creatureIndices = new Dictionary<CreatureGuid, int>();
    private static readonly Dictionary<CreatureGuid, ShaderStateRef> _shaderStates = new Dictionary<CreatureGuid, ShaderStateRef>();
    /// <summary>
    /// This map and _ownersToCreatures mirror each other and are changed together in SetOwner, the
    /// delete op and ClearAll. Removing an owner leaves an empty set behind rather than removing
    /// the key.
    /// </summary>
    private static readonly Dictionary<CreatureGuid, HashSet<PlayerGuid>> _creatureToOwners = new Dictionary<CreatureGuid, HashSet<PlayerGuid>>();
    private static readonly Dictionary<PlayerGuid, HashSet<CreatureGuid>> _ownersToCreatures = new Dictionary<PlayerGuid, HashSet<CreatureGuid>>();
    /// <summary>
    /// Each stored result is released when a different result replaces it, when its creature is
    /// deleted, or in ClearAll.
    /// </summary>
    private static readonly Dictionary<CreatureGuid, LineOfSightManager.LineOfSightResult> _lineOfSightResults = new Dictionary<CreatureGuid, LineOfSightManager.LineOfSightResult>();

    /// <summary>
    /// Null until the board sets up sync providers. Every send uses ?., so edits made before then
    /// stay local.
    /// </summary>
    private static ExternalOpHub<CreatureDataOp, DeleteCreatureOp, CreatureOwnerOp, AttackCreatureOp> _sender;
    /// <summary>
    /// Default means no creature's perception is shown.
    /// </summary>
    private static CreatureGuid _perceivingCreature;
    private static bool _requiresSync;
    private static float _nextTimeToSaveChanges;

    /// <summary>
    /// Bumped on each creature move. Cached line-of-sight results carry the value they were
    /// captured at, and a mismatch marks them out of date.
    /// </summary>
    public static ulong GlobalCreaturePositionStateCounter { get; private set; }

    public static event Action<bool> OnRequiresSyncStatusChanged;
    public static event Action CreatureOwnershipChanged;
    public static event Action<CreatureGuid, LineOfSightManager.LineOfSightResult> OnLineOfSightUpdated;

    protected override void OnSetupInternals()
    {
        // Removing before adding keeps a single subscription even if setup runs more than once.
        BoardSyncManager.OnSetupExternalSyncProviders -= OnBoardSetup;
        BoardSyncManager.OnSetupExternalSyncProviders += OnBoardSetup;
    }

    protected override void OnInstanceDestroy()
    {
        BoardSyncManager.OnSetupExternalSyncProviders -= OnBoardSetup;
        if (_defaultCreatureBaseBlob.IsCreated)
            _defaultCreatureBaseBlob.Dispose();
        _defaultCreatureBaseBlob = default;
        // The events are static and outlive this instance, so their subscribers are dropped here.
        OnRequiresSyncStatusChanged = null;
        CreatureOwnershipChanged = null;
        OnLineOfSightUpdated = null;
    }

    private void OnBoardSetup(ExternalSyncManager mgr)
    {
        // Only CreatureDataOp has a hand-written reader; the other three op types are
        // DataModel.Serialized structs.
        _sender = mgr.RegisterAsSyncDataProvider<CreatureManager, CreatureDataOp, DeleteCreatureOp, CreatureOwnerOp, AttackCreatureOp>(this,
            ExternalOp.Create<CreatureManager, CreatureDataOp>(this, CreatureDataOp.DeserializeAndAdvance),
            ExternalOp.Create<CreatureManager, DeleteCreatureOp>(this),
            ExternalOp.Create<CreatureManager, CreatureOwnerOp>(this),
            ExternalOp.Create<CreatureManager, AttackCreatureOp>(this));
    }

    private void Update()
    {
        // Only the principle GM saves, as with the board's sectors.
        if (_requiresSync && Time.time > _nextTimeToSaveChanges && BoardSessionManager.Board != null && BoardSessionManager.OurClientIsPrincipleGm)
            ForceSaveAndEnqueueAllNonUniqueCreatureChanges();
    }

    #region Board sync

    /// <summary>
    /// A joining client gets every creature of the board, uniques included, with its owners.
    /// </summary>
    public void OnBoardSyncSerialize(Writer writer)
    {
        // The last argument is true here and false when saving, which is the only difference
        // between the sync payload and the saved non-unique file.
        CollatedCreatureDataV2 collated = CollatedCreatureDataV2.CollateCreatures(_ownersToCreatures, _creatureToOwners, _creatures, true);
        CreatureSerializationV2.SerializeCollated(writer, collated);
        collated.Dispose();
    }

    public void OnBoardSyncDeserialize(Board board, Reader reader)
    {
        // Clearing first makes the sync replace the current creatures rather than merge with them.
        // ClearAll also resets the dirty flag, so the loaded creatures do not trigger a save.
        ClearAll();
        // The board being read is not the session's board yet.
        ReadCollatedAndAdd(reader, board);
    }

    private static void ReadCollatedAndAdd(Reader reader, Board board)
    {
        // Reading into fresh local collections and re-adding one creature at a time routes each
        // creature through AddOrUpdate, which creates shader states and raises presenter events.
        // Owners go through SetOwner, which keeps both owner maps in step. Nothing here marks the
        // board dirty.
        var data = new BList<CreatureDataV2>(64);
        var creatureToOwners = new Dictionary<CreatureGuid, HashSet<PlayerGuid>>();
        var ownersToCreatures = new Dictionary<PlayerGuid, HashSet<CreatureGuid>>();
        CreatureSerializationV2.DeserializeCollated(reader, data, creatureToOwners, ownersToCreatures);
        foreach (CreatureDataV2 creature in data)
        {
            AddOrUpdate(creature, false, board);
            if (creatureToOwners.TryGetValue(creature.CreatureId, out HashSet<PlayerGuid> owners))
                foreach (PlayerGuid owner in owners)
                    SetOwner(creature.CreatureId, owner, true);
        }
        // One ownership event covers the whole load instead of one per owner.
        CreatureOwnershipChanged?.Invoke();
    }

    /// <summary>
    /// The layout SerializeNonUniqueCreaturesJobV0 writes: the owner table, each creature's owner indices back to
    /// back, then each creature (CreatureDataV0) with its owner count.
    /// </summary>
    private static void ReadCollatedV0AndAdd(Reader reader, Board board)
    {
        reader.ReadCollection(out PlayerGuid[] ownerLookup);
        reader.ReadCollection(out byte[] owners);
        reader.Read(out ushort count);
        // A cursor shared by all creatures. If creature A has two owners and B has one, A reads
        // owners[0] and owners[1] and B reads owners[2]; each byte is an index into ownerLookup.
        int ownerAt = 0;
        for (int i = 0; i < count; i++)
        {
            CreatureDataV0.DeserializeNonUniqueAndAdvance(reader, out CreatureDataV0 c);
            reader.Read(out byte ownerCount);
            // Converts the V0 record into V2 form: its single BoardAssetId becomes the one morph,
            // with the active morph index 0. Fields that V0 lacks are left default or null.
            AddOrUpdate(new CreatureDataV2(new[] { c.BoardAssetId }, 0, c.CreatureId, c.Position, c.Rotation,
                new CreatureDataV2.ScalesPack(c.ScaleEncoded), c.Alias, new CreatureColorIndex(c.TintIndex0),
                new CreatureColorIndex(c.TintIndex1), new CreatureColorIndex(c.TintIndex2), new CreatureColorIndex(c.TintIndex3),
                new CreatureColorIndex(c.TintIndex4), new CreatureColorIndex(c.TintIndex5), default, default, c.Color,
                c.Hp, c.Stat0, c.Stat1, c.Stat2, c.Stat3, default, default, default, default,
                c.TorchState, default, c.ExplicitlyHidden, c.Flying, null, null, null), false, board);
            for (int j = 0; j < ownerCount; j++)
                SetOwner(c.CreatureId, ownerLookup[owners[ownerAt++]], true);
        }
        CreatureOwnershipChanged?.Invoke();
    }

    public static void SerializeHeader(Writer writer)
    {
        writer.Write(CREATURE_FILE_VERSION);
    }

    public static void LoadNonUniquesIntoBoard(string path)
    {
        // The whole file is read into memory before decompression. The Temp buffers are freed by
        // using, and the MiniZ scratch buffer in finally, even when a read throws.
        using var compressed = new NativeArray<byte>(File.ReadAllBytes(path), Allocator.Temp);
        using var decompressed = new NativeList<byte>(16384, Allocator.Temp);
        var tmp = MiniZ.MakeDecompressTempBuffer(Allocator.Temp);
        try
        {
            MiniZ.Decompress(in compressed, decompressed, in tmp);
            var reader = new Reader();
            reader.Reset(decompressed, 0);
            reader.Read(out ushort version);
            // Any first ushort other than 2 is taken as an unversioned file, and the reader is
            // rewound so the owner table is read from byte 0.
            if (version != CREATURE_FILE_VERSION)
            {
                // The board upgrader's file (SerializeNonUniqueCreaturesJobV0) has no version: it starts with its owner table.
                reader.Reset(decompressed, 0);
                ReadCollatedV0AndAdd(reader, BoardSessionManager.Board);
                return;
            }
            ReadCollatedAndAdd(reader, BoardSessionManager.Board);
        }
        finally
        {
            tmp.Dispose();
        }
    }

    public static string EnsureAndGetCreaturesDir(BoardInfo boardInfo)
    {
        return FileB.EnsureDir(Path.Combine(BoardSyncManager.GetBoardPersistDir(boardInfo), "Creatures"));
    }

    public static void ForceSaveAndEnqueueAllNonUniqueCreatureChanges(SyncCompleteNotifier.Handle handle = default)
    {
        BoardInfo boardInfo = BoardSessionManager.CurrentBoardInfo;
        if (_requiresSync && boardInfo.IsValid)
        {
            // Nothing is collated unless the board is dirty and the current board info is valid,
            // but the handle reaches the upload manager either way.
            CollatedCreatureDataV2 collated = CollatedCreatureDataV2.CollateCreatures(_ownersToCreatures, _creatureToOwners, _creatures, false);
            CreatureUploadManager.AddUpload(new UploadNonUniqueCreaturesToBackendV2(boardInfo, collated));
            // The dirty flag clears as soon as the upload is queued, not when it finishes, so a
            // change made meanwhile marks the board dirty again for the next save.
            SetRequiresSync(false);
        }
        CreatureUploadManager.AddCompletionNotifier(handle);
    }

    private static void SetRequiresSync(bool value)
    {
        _nextTimeToSaveChanges = Time.time + SAVE_CHANGES_FREQ;
        // The event fires only when the flag actually flips, but the timer above moves on every
        // call.
        if (_requiresSync == value) return;
        _requiresSync = value;
        OnRequiresSyncStatusChanged?.Invoke(value);
    }

    #endregion

    #region Ops

    /// <summary>
    /// This client's own ops were applied when sent (Send); applied again when they come back, they would undo
    /// a later change made here, such as a move stored with StoreLocationData.
    /// </summary>
    public void OnOp(CreatureDataOp op, MessageInfo msgInfo)
    {
        // With no board loaded, every data op is applied.
        if (BoardSessionManager.Board == null || !msgInfo.IsFrom(BoardSessionManager.Board.LocalClient))
            Change(op.Data, op.Teleport);
    }

    public void OnOp(DeleteCreatureOp op, MessageInfo msgInfo)
    {
        // An unknown id returns at once, so a repeated delete does nothing.
        if (!_creatureIndices.TryGetValue(op.CreatureId, out int index)) return;

        // Read before removal, since the record is gone afterwards.
        if (!_creatures[index].IsUnique) SetRequiresSync(true);
        CreaturePresenter.OnCreatureDeleted(op.CreatureId);
        InitiativeManager.ReleaseCreature(op.CreatureId);

        // Swap-back removal: deleting index 0 of [A, B, C] moves C to slot 0, so C's map entry is
        // rewritten. When the last element is deleted, index equals the new length and no entry
        // moves.
        _creatures.RemoveAtSwapBack(index);
        _creatureIndices.Remove(op.CreatureId);
        if (index < _creatures.Length)
            _creatureIndices[_creatures[index].CreatureId] = index;

        // The ref goes back to the shader state manager only while a board presentation exists;
        // otherwise it is just dropped from the map.
        if (_shaderStates.Remove(op.CreatureId, out ShaderStateRef shaderRef) && BoardSessionManager.BoardPresentation != null)
            BoardSessionManager.BoardPresentation.ShaderStateManager.ReturnShaderStateRef(shaderRef);
        if (_lineOfSightResults.Remove(op.CreatureId, out var los))
            los.Release();

        if (_creatureToOwners.Remove(op.CreatureId, out HashSet<PlayerGuid> owners))
        {
            // Each owner also loses the creature from its own set, which keeps both maps in step.
            foreach (PlayerGuid owner in owners)
                _ownersToCreatures[owner].Remove(op.CreatureId);
            CreatureOwnershipChanged?.Invoke();
        }
    }

    public void OnOp(CreatureOwnerOp op, MessageInfo msgInfo)
    {
        // Ownership is recorded even for a creature id that is not in the list; only a known
        // non-unique creature marks the board dirty.
        SetOwner(op.CreatureId, op.PlayerId, op.Owns);
        if (_creatureIndices.TryGetValue(op.CreatureId, out int index) && !_creatures[index].IsUnique)
            SetRequiresSync(true);
        CreatureOwnershipChanged?.Invoke();
    }

    public void OnOp(AttackCreatureOp op, MessageInfo msgInfo)
    {
        // Attacks are only presented; no stored creature data changes.
        CreaturePresenter.OnCreatureAttack(op.AttackerId, op.AttackerPosition, op.VictimId, op.VictimPosition);
    }

    /// <summary>
    /// A change made on the board; loading creatures is no change and leaves the sync state alone.
    /// </summary>
    private static void Change(in CreatureDataV2 data, bool teleport)
    {
        if (!data.IsUnique) SetRequiresSync(true);
        AddOrUpdate(data, teleport);
    }

    private static void AddOrUpdate(in CreatureDataV2 data, bool teleport, Board board = null)
    {
        // An update replaces the record in place and keeps the existing shader state. It reapplies
        // visibility only when ExplicitlyHidden changed.
        if (_creatureIndices.TryGetValue(data.CreatureId, out int index))
        {
            CreatureDataV2 old = _creatures[index];
            _creatures[index] = data;
            if (old.ExplicitlyHidden != data.ExplicitlyHidden) RequestApplyVisibility(data.CreatureId);
            CreaturePresenter.OnCreatureDataChanged(data, teleport);
            return;
        }

        // The index is taken before Add, so it equals the new element's position.
        _creatureIndices[data.CreatureId] = _creatures.Length;
        _creatures.Add(data);

        BoardPresentation presentation = BoardSessionManager.BoardPresentation;
        // The board argument lets a sync read for a board not yet in the session still get hide
        // states; without it, the session's board is used.
        board ??= BoardSessionManager.Board;
        if (presentation != null && board != null)
        {
            // A new creature's shader starts with the hide-volume state at its position, the
            // board's current time and an inward drop-in animation.
            var state = new ShaderState(board.GetHideStateForItemAtPosition(data.Position), board.Time, 0f,
                ShaderState.DropInAnimationKind.Animate, ShaderState.DropInDirection.In,
                ShaderState.AdditiveAnimationKind.None, ShaderState.AdditiveDirection.Out, ShaderState.AdditiveModifier.Option0);
            state.ExplicitlyHidden = data.ExplicitlyHidden;
            int id = presentation.ShaderStateManager.AcquireAndAssignShaderStateRef(state);
            _shaderStates[data.CreatureId] = presentation.ShaderStateManager.GetStateRefForId(id);
        }

        // The presenter hears of the creature even when no shader state was made for lack of a
        // board or presentation.
        CreaturePresenter.OnCreatureAdded(data);
    }

    private static void SetOwner(CreatureGuid creatureId, PlayerGuid playerId, bool owns)
    {
        // Sets are created on demand for both sides, even when the call removes ownership.
        if (!_creatureToOwners.TryGetValue(creatureId, out HashSet<PlayerGuid> owners))
            _creatureToOwners[creatureId] = owners = new HashSet<PlayerGuid>();
        if (!_ownersToCreatures.TryGetValue(playerId, out HashSet<CreatureGuid> creatures))
            _ownersToCreatures[playerId] = creatures = new HashSet<CreatureGuid>();

        if (owns)
        {
            owners.Add(playerId);
            creatures.Add(creatureId);
        }
        else
        {
            owners.Remove(playerId);
            creatures.Remove(creatureId);
        }
    }

    /// <summary>
    /// Applies the change here at once and sends it, so the local view does not wait for the op
    /// to come back; it is not applied again when it does.
    /// </summary>
    private static void Send(in CreatureDataV2 data, bool teleport = false)
    {
        // Applying first means local data changes even while _sender is null. The op then carries
        // the same record and teleport flag.
        Change(data, teleport);
        _sender?.Send(new CreatureDataOp(data, teleport));
    }

    #endregion

    #region Creature data

    public static bool TryGetCreatureData(CreatureGuid creatureId, out CreatureDataV2 data)
    {
        if (_creatureIndices.TryGetValue(creatureId, out int index))
        {
            data = _creatures[index];
            return true;
        }
        data = default;
        return false;
    }

    public static bool TryGetUniqueCreatureData(UniqueCreatureGuid uniqueId, out CreatureDataV2 data)
    {
        // Only the first count entries of the backing array are live. The scan is linear and
        // returns the first match.
        CreatureDataV2[] buf = _creatures.GetBufferUnsafe(out int count);
        for (int i = 0; i < count; ++i)
        {
            if (buf[i].UniqueId == uniqueId)
            {
                data = buf[i];
                return true;
            }
        }
        data = default;
        return false;
    }

    public static bool TryGetCreatureShaderState(CreatureGuid creatureId, out ShaderStateRef shaderRef) => _shaderStates.TryGetValue(creatureId, out shaderRef);

    public static bool TryGetCreatureDataAndShaderState(CreatureGuid creatureId, out CreatureDataV2 data, out ShaderStateRef shaderRef)
    {
        shaderRef = default;
        // shaderRef is set beforehand because the && skips the second call when the creature is
        // unknown.
        return TryGetCreatureData(creatureId, out data) && TryGetCreatureShaderState(creatureId, out shaderRef);
    }

    public static string AliasOrAssetName(in CreatureDataV2 data)
    {
        if (!string.IsNullOrEmpty(data.Alias)) return data.Alias;
        // Falls back to the asset database name of the active morph, or to an empty string when
        // the data is not created or has no entry.
        return data.IsCreated && AssetDb.TryGetIndexData(data.GetActiveBoardAssetId(), out AssetDb.DbEntry entry) ? entry.Name : "";
    }

    public static Sprite GetIconForCreature(CreatureGuid creatureId)
    {
        // The presented asset's portrait comes first, the database icon is the fallback, and null
        // is the last resort.
        if (CreaturePresenter.TryGetAsset(creatureId, out CreatureBoardAsset asset))
            return asset.Creature.Portrait;
        return TryGetCreatureData(creatureId, out CreatureDataV2 data) && AssetDb.TryGetIndexData(data.GetActiveBoardAssetId(), out AssetDb.DbEntry entry) ? entry.Icon : null;
    }

    public static BlobView<AssetLoaderData.Packed> GetAssetLoaderDataForDefaultCreatureBase()
    {
        if (!_defaultCreatureBaseBlob.IsCreated)
        {
            using var builder = new BlobBuilder(Allocator.Temp);
            // Instance is needed because the serialized template is an instance field while the
            // blob is static.
            Instance._defaultCreatureBase.Pack(builder, default, ref builder.ConstructRoot<AssetLoaderData.Packed>());
            _defaultCreatureBaseBlob = builder.CreateBlobAssetReference<AssetLoaderData.Packed>(Allocator.Persistent);
        }
        return _defaultCreatureBaseBlob.TakeView();
    }

    /// <summary>
    /// Keeps a position inside the base board, which spans -1024..1024 in x and z and -512..512 in
    /// y (see BoardMath).
    /// </summary>
    public static float3 ClampPositionToBoardBounds(in float3 pos)
    {
        const int side = SectorId.SECTORS_PER_AXIS * SubSectorId.ZONES_PER_AXIS * Zone.SIDE_LENGTH_I;
        var min = new float3(-1024f, -512f, -1024f);
        // The upper corner is the lower one plus, per axis, the sub-board count times one
        // sub-board's side length; x and z share a count.
        return math.clamp(pos, min, min + new float3(BoardMath.SUB_BOARDS_XZ, BoardMath.SUB_BOARDS_Y, BoardMath.SUB_BOARDS_XZ) * side);
    }

    public static bool FindClosestCreatureToPos(CreatureGuid[] creatureIds, float3 pos, out CreatureGuid closest, out float distance)
    {
        closest = default;
        // Ids without data are skipped. If none is found, closest stays default and the result is
        // false.
        distance = float.MaxValue;
        foreach (CreatureGuid id in creatureIds)
        {
            if (TryGetCreatureData(id, out CreatureDataV2 data) && math.distance(data.Position, pos) < distance)
            {
                closest = id;
                distance = math.distance(data.Position, pos);
            }
        }
        return closest != default;
    }

    public static void CreateAndAddNewCreature(CreatureDataV2 data, float3 position, Quaternion rotation, bool flying = false, bool hidden = false)
    {
        // A unique creature keeps its id; every other placement is a new creature.
        if (!data.IsUnique || data.CreatureId == default)
            data.CreatureId = new CreatureGuid(new NGuid(Guid.NewGuid()));
        data.Position = position;
        // Stored as a bam3 built from the Euler degrees of the given rotation.
        data.Rotation = bam3.FromEulerDegrees(rotation.eulerAngles);
        data.Flying = flying;
        data.ExplicitlyHidden = hidden;
        // Placing a unique creature is sent as a teleport, and its location is then pushed to the
        // backend.
        Send(data, data.IsUnique);
        if (data.IsUnique) PushUniqueLocation(data);
    }

    public static void DeleteCreature(CreatureGuid creatureId, UniqueCreatureGuid uniqueId)
    {
        // Applied here through the same handler that remote deletes use, then broadcast. A unique
        // creature also leaves the board in the backend.
        Instance.OnOp(new DeleteCreatureOp(creatureId), default);
        _sender?.Send(new DeleteCreatureOp(creatureId));
        if (uniqueId != default)
            GarteTro.Api3.CampaignUniqueCreatureLeaveBoard(BoardSessionManager.CurrentBoardInfo.Id.Value, BoardSessionManager.CurrentBoardInfo.CampaignId.Value, uniqueId.Value, BackendManager.SessionId, _ => { }, LogBackendError);
    }

    public static void StoreLocationData(CreatureGuid creatureId, Vector3 position, Quaternion rotation)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data)) return;
        data.Position = position;
        data.Rotation = bam3.FromEulerDegrees(rotation.eulerAngles);
        // Change applies the move locally only; no op is sent from here.
        Change(data, false);
        // A unique creature's location reaches the backend only from a client that can control it.
        if (data.IsUnique && LocalClient.CanControlCreature(creatureId)) PushUniqueLocation(data);
    }

    public static void SetCreatureName(CreatureGuid creatureId, string name)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data)) return;
        data.Alias = name;
        // Each setter follows the same pattern: copy the record, change one field, Send the whole
        // record, and for a unique creature mirror that field to the backend. The success response
        // is ignored and errors are logged.
        Send(data);
        if (data.IsUnique) GarteTro.Api4.UpdateUniqueCreatureName(data.UniqueId.Value, name, _ => { }, LogBackendError);
    }

    public static void SetLink(CreatureGuid creatureId, string link)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data)) return;
        data.Link = link;
        Send(data);
        if (data.IsUnique) GarteTro.Api5.UpdateUniqueCreatureLink(data.UniqueId.Value, link, _ => { }, LogBackendError);
    }

    public static void SetCreatureFlyingState(CreatureGuid creatureId, bool state)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data)) return;
        data.Flying = state;
        Send(data);
        if (data.IsUnique) GarteTro.Api4.UpdateUniqueCreatureMoveState(data.UniqueId.Value, state, _ => { }, LogBackendError);
    }

    public static void SetCreatureTorchState(CreatureGuid creatureId, bool state)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data)) return;
        data.TorchState = state;
        Send(data);
        if (data.IsUnique) GarteTro.Api4.UpdateUniqueCreatureTorchState(data.UniqueId.Value, state, _ => { }, LogBackendError);
    }

    public static void SetCreatureExplicitHideState(CreatureGuid creatureId, bool state)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data)) return;
        data.ExplicitlyHidden = state;
        Send(data);
        if (data.IsUnique) GarteTro.Api4.UpdateUniqueCreatureHideState(data.UniqueId.Value, state, _ => { }, LogBackendError);
    }

    public static void SetCreatureScale(CreatureGuid creatureId, int morphIndex, float scale)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data)) return;
        data.SetScaleForMorph(morphIndex, scale);
        Send(data);
        if (data.IsUnique) GarteTro.Api4.UpdateUniqueCreatureScales(data.UniqueId.Value, data.PackedScales.Packed, _ => { }, LogBackendError);
    }

    public static void SetCreatureStatByIndex(CreatureGuid creatureId, CreatureStat stat, int index)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data)) return;
        // -1 selects Hp and 0 to 7 the numbered stats; any other index throws before anything is
        // sent.
        switch (index)
        {
            case -1: data.Hp = stat; break;
            case 0: data.Stat0 = stat; break;
            case 1: data.Stat1 = stat; break;
            case 2: data.Stat2 = stat; break;
            case 3: data.Stat3 = stat; break;
            case 4: data.Stat4 = stat; break;
            case 5: data.Stat5 = stat; break;
            case 6: data.Stat6 = stat; break;
            case 7: data.Stat7 = stat; break;
            default: throw new IndexOutOfRangeException($"Index received was {index}");
        }
        Send(data);
        if (data.IsUnique) GarteTro.Api4.UpdateUniqueCreatureStats(data.UniqueId.Value, ToApiStats(data), _ => { }, LogBackendError);
    }

    public static void SetBaseColorIndex(CreatureGuid creatureId, CreatureColorIndex index)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data)) return;
        data.BaseColorIndex = index;
        Send(data);
        if (data.IsUnique) GarteTro.Api4.UpdateUniqueCreatureColors(ToApiColors(data), data.UniqueId.Value, _ => { }, LogBackendError);
    }

    public static void AddPersistentEmote(CreatureGuid creatureId, NGuid emoteId)
    {
        // An emote that is already active is not added twice; a new one goes at the end of a new
        // array.
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data) || Array.IndexOf(data.ActiveEmoteIds, emoteId) != -1) return;
        var emotes = new NGuid[data.ActiveEmoteIds.Length + 1];
        data.ActiveEmoteIds.CopyTo(emotes, 0);
        emotes[emotes.Length - 1] = emoteId;
        SetActiveEmotes(data, emotes);
    }

    public static void RemovePersistentEmote(CreatureGuid creatureId, NGuid emoteId)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data) || Array.IndexOf(data.ActiveEmoteIds, emoteId) == -1) return;
        // FindAll builds a new array without the emote, so the record's old array is not changed
        // in place.
        SetActiveEmotes(data, Array.FindAll(data.ActiveEmoteIds, x => x != emoteId));
    }

    private static void SetActiveEmotes(CreatureDataV2 data, NGuid[] emotes)
    {
        data.ActiveEmoteIds = emotes;
        Send(data);
        if (data.IsUnique) GarteTro.Api4.UpdateUniqueCreatureActiveEmotes(emotes, data.UniqueId.Value, _ => { }, LogBackendError);
    }

    /// <summary>
    /// A GM attacks at once; a player's attack goes to the GM as a request, played when approved.
    /// </summary>
    public static void AttackCreature(CreatureGuid attackerId, float3 attackerPosition, CreatureGuid victimId, float3 victimPosition)
    {
        if (!LocalClient.IsInGmMode)
        {
            GmRequestManager.SendCreatureAttackGmRequest(attackerId, attackerPosition, victimId, victimPosition);
            return;
        }
        var op = new AttackCreatureOp(attackerId, attackerPosition, victimId, victimPosition);
        // Without a sender the attack is only presented locally. With one it is not presented
        // here; the op coming back through OnOp presents it.
        if (_sender != null) _sender.Send(op);
        else Instance.OnOp(op, default);
    }

    #endregion

    #region Uniques

    public static void ApplyUniquesFromBackend(List<UniqueCreatureInfo> uniques)
    {
        BoardGuid boardId = BoardSessionManager.CurrentBoardInfo.Id;
        foreach (UniqueCreatureInfo unique in uniques)
        {
            // Only uniques on the current board are added, through AddOrUpdate, so no save is
            // triggered. Owners are added but never removed here.
            if (unique.BoardId != boardId) continue;
            AddOrUpdate(unique.Data, false);
            foreach (PlayerGuid owner in unique.Owners)
                SetOwner(unique.Data.CreatureId, owner, true);
        }
        CreatureOwnershipChanged?.Invoke();
    }

    /// <summary>
    /// The backend keeps the creature in the campaign from now on, under its creature id.
    /// </summary>
    public static void MakeCreatureUnique(CreatureGuid creatureId)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data) || data.IsUnique) return;
        // The unique id reuses the creature id's value.
        data.UniqueId = new UniqueCreatureGuid(creatureId.Value);
        BoardInfo boardInfo = BoardSessionManager.CurrentBoardInfo;
        var unique = new GarteTro.Api5UniqueCreature
        {
            ActiveEmoteIds = data.ActiveEmoteIds,
            ActiveMorphIndex = data.ActiveMorphIndex,
            Alias = data.Alias,
            Colors = ToApiColors(data),
            CreatureId = creatureId.Value,
            EmoteOverrides = data.EmoteSlotOverrides.MapArray(x => new GarteTro.Api4EmoteSlotOverride { EmoteId = x.EmoteId, SlotIndex = x.SlotIndex }),
            ExplicitlyHidden = data.ExplicitlyHidden,
            Flying = data.Flying,
            Link = data.Link,
            Location = ToApiLocation(data),
            MorphAssetIds = data.BoardAssetIds,
            Owners = _creatureToOwners.TryGetValue(creatureId, out HashSet<PlayerGuid> owners) ? System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(owners, x => x.Value)) : Array.Empty<NGuid>(),
            PackedScales = data.PackedScales.Packed,
            Stats = ToApiStats(data),
            TorchState = data.TorchState,
        };
        GarteTro.Api5.AddUniqueCreature(boardInfo.CampaignId.Value, unique, resp =>
        {
            // The record is sent with its new unique id only after the backend reports success;
            // until then the local data stays non-unique.
            if (resp.ResCode != 0) return;
            Send(data);
            // The non-unique file still holds it until it is saved again.
            SetRequiresSync(true);
        }, LogBackendError);
    }

    public static void MakeCreatureNonUnique(CreatureGuid creatureId)
    {
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data) || !data.IsUnique) return;
        UniqueCreatureGuid uniqueId = data.UniqueId;
        // The cleared id goes out only once the backend confirms the removal.
        data.UniqueId = default;
        GarteTro.Api3.CampaignRemoveUniqueCreature(BoardSessionManager.CurrentBoardInfo.CampaignId.Value, BackendManager.SessionId, uniqueId.Value, resp =>
        {
            if (resp.ResCode == 0) Send(data);
        }, LogBackendError);
    }

    private static void PushUniqueLocation(in CreatureDataV2 data)
    {
        GarteTro.Api4.UpdateUniqueCreatureLocation(data.UniqueId.Value, false, ToApiLocation(data), _ => { }, LogBackendError);
    }

    /// <summary>
    /// The rotation goes back from bam3 to a Quaternion through Euler degrees, the reverse of what
    /// placement and moves store.
    /// </summary>
    private static GarteTro.Api4CreatureLocation ToApiLocation(in CreatureDataV2 data) => new GarteTro.Api4CreatureLocation
    {
        BoardId = BoardSessionManager.CurrentBoardInfo.Id.Value,
        Position = data.Position,
        Rotation = Quaternion.Euler(data.Rotation.ToEulerDegrees()),
    };

    private static GarteTro.Api4CreatureStats ToApiStats(in CreatureDataV2 data) => new GarteTro.Api4CreatureStats
    {
        Hp = data.Hp,
        Stat0 = data.Stat0,
        Stat1 = data.Stat1,
        Stat2 = data.Stat2,
        Stat3 = data.Stat3,
        Stat4 = data.Stat4,
        Stat5 = data.Stat5,
        Stat6 = data.Stat6,
        Stat7 = data.Stat7,
    };

    private static GarteTro.Api4CreatureColors ToApiColors(in CreatureDataV2 data) => new GarteTro.Api4CreatureColors
    {
        TintIndex0 = data.TintIndex0.Index,
        TintIndex1 = data.TintIndex1.Index,
        TintIndex2 = data.TintIndex2.Index,
        TintIndex3 = data.TintIndex3.Index,
        TintIndex4 = data.TintIndex4.Index,
        TintIndex5 = data.TintIndex5.Index,
        ChatColorIndex = data.ChatColorIndex.Index,
        BaseColorIndex = data.BaseColorIndex.Index,
        Color = data.Color.ToInt(),
    };

    /// <summary>
    /// Backend failures are only logged; no local change is rolled back.
    /// </summary>
    private static void LogBackendError(Exception e) => Debug.LogError("CreatureManager: backend request failed: " + e);

    #endregion

    #region Owners

    public static bool PlayerOwnsCreature(PlayerGuid playerId, CreatureGuid creatureId) =>
        _creatureToOwners.TryGetValue(creatureId, out HashSet<PlayerGuid> owners) && owners.Contains(playerId);

    public static bool DoesPlayerOwnCreature(PlayerGuid playerId, CreatureGuid creatureId) => PlayerOwnsCreature(playerId, creatureId);

    /// <summary>
    /// A player with GM rights controls every creature, as LocalClient.CanControlCreature grants GM
    /// mode.
    /// </summary>
    public static bool PlayerCanControlCreature(PlayerGuid playerId, CreatureGuid creatureId) =>
        PlayerOwnsCreature(playerId, creatureId) || (CampaignSessionManager.PlayersInfo.TryGetValue(playerId, out PlayerInfo info) && info.Rights.CanGm);

    public static bool ClientHasControlOfCreature(ClientGuid clientId, CreatureGuid creatureId) =>
        BoardSessionManager.ClientsPlayerGuids.TryGetValue(clientId, out PlayerGuid playerId) && PlayerOwnsCreature(playerId, creatureId);

    public static bool TryGetPlayerOwnedCreatureIds(PlayerGuid playerId, out CreatureGuid[] creatureIds)
    {
        if (_ownersToCreatures.TryGetValue(playerId, out HashSet<CreatureGuid> creatures))
        {
            creatureIds = new CreatureGuid[creatures.Count];
            // The caller gets a copy. A player who has lost all their creatures still has an empty
            // set, so the result is true with an empty array.
            creatures.CopyTo(creatureIds);
            return true;
        }
        creatureIds = null;
        return false;
    }

    public static void GivePlayerControlOfCreature(PlayerGuid requesterId, PlayerGuid playerId, CreatureGuid creatureId) => SendOwnership(playerId, creatureId, true);

    public static void RevokePlayerControlOfCreature(PlayerGuid requesterId, PlayerGuid playerId, CreatureGuid creatureId) => SendOwnership(playerId, creatureId, false);

    private static void SendOwnership(PlayerGuid playerId, CreatureGuid creatureId, bool owns)
    {
        var op = new CreatureOwnerOp(creatureId, playerId, owns);
        // Applied locally through OnOp first, then broadcast, then mirrored to the backend for
        // unique creatures.
        Instance.OnOp(op, default);
        _sender?.Send(op);
        if (!TryGetCreatureData(creatureId, out CreatureDataV2 data) || !data.IsUnique) return;
        NGuid campaignId = BoardSessionManager.CurrentBoardInfo.CampaignId.Value;
        if (owns) GarteTro.Api5.CampaignGiveControlOfUniqueCreature(campaignId, data.UniqueId.Value, playerId.Value, _ => { }, LogBackendError);
        else GarteTro.Api5.CampaignRemoveControlOfUniqueCreature(campaignId, data.UniqueId.Value, playerId.Value, _ => { }, LogBackendError);
    }

    #endregion

    #region Visibility and perception

    public void ClearAll()
    {
        if (CreaturePresenter.HasInstance) CreaturePresenter.Instance.ClearAll();
        ClearPerception();
        // ClearPerception runs before the maps are cleared, so no shader state stays marked in
        // view, and every cached result is released before its map is cleared.
        foreach (var los in _lineOfSightResults.Values) los.Release();
        _lineOfSightResults.Clear();
        _creatures.Clear();
        _creatureIndices.Clear();
        _shaderStates.Clear();
        _creatureToOwners.Clear();
        _ownersToCreatures.Clear();
        // Also resets the save timer, as SetRequiresSync does on every call.
        SetRequiresSync(false);
        CreatureOwnershipChanged?.Invoke();
    }

    public void ApplyAllHideVolumesWithinBoundsToCreatures(Bounds bounds, NativeList<HideVolume> hideVolumes)
    {
        CreatureDataV2[] buf = _creatures.GetBufferUnsafe(out int count);
        for (int i = 0; i < count; ++i)
        {
            // Only creatures inside the bounds that have a shader state are re-evaluated against
            // the given volumes.
            if (bounds.Contains(buf[i].Position) && _shaderStates.TryGetValue(buf[i].CreatureId, out ShaderStateRef shaderRef))
            {
                shaderRef.RefToState().HideVolumeState = Board.GetHideStateForItemAtPositionInGivenVolumes(hideVolumes, buf[i].Position);
                CreaturePresenter.OnVisibilityChanged(shaderRef.Id);
            }
        }
    }

    public static void ForceUpdateIsInsideHideVolume(CreatureGuid creatureId)
    {
        if (BoardSessionManager.Board != null && TryGetCreatureDataAndShaderState(creatureId, out CreatureDataV2 data, out ShaderStateRef shaderRef))
            shaderRef.RefToState().HideVolumeState = BoardSessionManager.Board.GetHideStateForItemAtPosition(data.Position);
    }

    public static void RequestApplyVisibility(CreatureGuid creatureId)
    {
        if (TryGetCreatureDataAndShaderState(creatureId, out CreatureDataV2 data, out ShaderStateRef shaderRef))
        {
            // Copies the stored hidden flag into the shader state and tells the presenter.
            shaderRef.RefToState().ExplicitlyHidden = data.ExplicitlyHidden;
            CreaturePresenter.OnVisibilityChanged(shaderRef.Id);
        }
    }

    public static void RegisterAllForUpdateToVisibility()
    {
        CreatureDataV2[] buf = _creatures.GetBufferUnsafe(out int count);
        for (int i = 0; i < count; ++i)
            RequestApplyVisibility(buf[i].CreatureId);
    }

    public static void VisitAllCreatureLocations<T>(T visitor) where T : ICreatureVisibilityVisitor
    {
        CreatureDataV2[] buf = _creatures.GetBufferUnsafe(out int count);
        for (int i = 0; i < count; ++i)
        {
            // The visitor returns true when it changed the state, and only then is the presenter
            // told.
            if (_shaderStates.TryGetValue(buf[i].CreatureId, out ShaderStateRef shaderRef) && visitor.Visit(buf[i].Position, ref shaderRef.RefToState()))
                CreaturePresenter.OnVisibilityChanged(shaderRef.Id);
        }
    }

    public static void TrackCreaturePositionChange() => GlobalCreaturePositionStateCounter++;

    /// <summary>
    /// A creature moved: the creature whose perception is shown and the local player's own
    /// creatures (whose views clear the fog) look again.
    /// </summary>
    public static void MaybeUpdatePerceptionForParty(float3 oldPosition, float3 newPosition)
    {
        // Requests a view map for the shown creature and for each creature the local player owns,
        // skipping the shown one so it is not requested twice.
        if (_perceivingCreature != default)
            ViewPointManager.RequestViewMap(_perceivingCreature);
        if (_ownersToCreatures.TryGetValue(LocalPlayer.Id, out HashSet<CreatureGuid> owned))
            foreach (CreatureGuid id in owned)
                if (id != _perceivingCreature)
                    ViewPointManager.RequestViewMap(id);
    }

    /// <summary>
    /// Returns false when a result taken since the last creature move is at hand (given in los);
    /// otherwise a new check is started and its result comes through OnLineOfSightUpdated.
    /// </summary>
    public static bool UpdatePerception(CreatureGuid creatureId, out LineOfSightManager.LineOfSightResult los)
    {
        // Set before the cache check, so OnViewCaptureReady forwards this creature's next view to
        // the line-of-sight check.
        _perceivingCreature = creatureId;
        if (_lineOfSightResults.TryGetValue(creatureId, out los) && los.GlobalCreaturePositionStateAtTimeOfCapture == GlobalCreaturePositionStateCounter)
            return false;
        ViewPointManager.RequestViewMap(creatureId);
        return true;
    }

    public static void ClearPerception()
    {
        _perceivingCreature = default;
        // Only valid refs are touched, and each one leaves the active line of sight.
        foreach (ShaderStateRef shaderRef in _shaderStates.Values)
            if (shaderRef.IsValid) shaderRef.RefToState().InActiveLineOfSight = false;
    }

    public static bool TryGetViewCapturePosition(CreatureGuid creatureId, out float3 position)
    {
        // Uses the presented asset's head hook; the result is false when the creature is not
        // presented or has no head hook.
        if (CreaturePresenter.TryGetAsset(creatureId, out CreatureBoardAsset asset) && asset.HookHead != null)
        {
            position = asset.HookHead.position;
            return true;
        }
        position = default;
        return false;
    }

    /// <summary>
    /// The shown creature's view goes on to the line of sight check. Returns true when the view
    /// should clear the fog, which a creature owned by any player does.
    /// </summary>
    public static bool OnViewCaptureReady(CreatureGuid creatureId, ViewPointManager.ViewMapRef viewMapRef)
    {
        if (creatureId == _perceivingCreature)
            LineOfSightManager.RequestLineOfSightCheck(creatureId, viewMapRef);
        // Count is checked because owner removal leaves empty sets behind.
        return _creatureToOwners.TryGetValue(creatureId, out HashSet<PlayerGuid> owners) && owners.Count != 0;
    }

    public static void OnLineOfSightReady(CreatureGuid creatureId, LineOfSightManager.LineOfSightResult result)
    {
        // The old result is released unless it equals the one being stored.
        if (_lineOfSightResults.TryGetValue(creatureId, out var old) && old != result)
            old.Release();
        _lineOfSightResults[creatureId] = result;

        if (creatureId == _perceivingCreature)
        {
            // Every valid shader state is marked by whether its id is in the result's
            // ShaderIdsInView.
            foreach (ShaderStateRef shaderRef in _shaderStates.Values)
                if (shaderRef.IsValid) shaderRef.RefToState().InActiveLineOfSight = result.ShaderIdsInView.Contains(shaderRef.Id);
        }
        // Fires for every creature's result, not only the shown creature's.
        OnLineOfSightUpdated?.Invoke(creatureId, result);
    }

    #endregion
}

/// <summary>
/// A creature's whole data, sent when it is placed or changed; Teleport moves it at once.
/// </summary>
public class CreatureDataOp : IBrSerializable
{
    public CreatureDataV2 Data;
    public bool Teleport;

    /// <summary>
    /// Used by DeserializeAndAdvance, which fills the fields afterwards.
    /// </summary>
    public CreatureDataOp() { }

    public CreatureDataOp(CreatureDataV2 data, bool teleport)
    {
        Data = data;
        Teleport = teleport;
    }

    public void Serialize(Writer writer)
    {
        // Owners are not written. The order here, record then Teleport, must match
        // DeserializeAndAdvance.
        CreatureSerializationV2.SerializeSingleSansOwners(writer, Data);
        writer.Write(Teleport);
    }

    public static void DeserializeAndAdvance(Reader reader, out CreatureDataOp val)
    {
        val = new CreatureDataOp();
        CreatureSerializationV2.DeserializeSingleSansOwners(reader, out val.Data);
        reader.Read(out val.Teleport);
    }
}

/// <summary>
/// Only the id travels, and each receiver removes whatever it holds for that id.
/// </summary>
[DataModel.Serialized]
public readonly struct DeleteCreatureOp
{
    public readonly CreatureGuid CreatureId;

    public DeleteCreatureOp(CreatureGuid creatureId)
    {
        CreatureId = creatureId;
    }
}

[DataModel.Serialized]
public readonly struct CreatureOwnerOp
{
    public readonly CreatureGuid CreatureId;
    public readonly PlayerGuid PlayerId;
    /// <summary>
    /// True grants ownership and false revokes it.
    /// </summary>
    public readonly bool Owns;

    public CreatureOwnerOp(CreatureGuid creatureId, PlayerGuid playerId, bool owns)
    {
        CreatureId = creatureId;
        PlayerId = playerId;
        Owns = owns;
    }
}

/// <summary>
/// Positions travel with the ids, so every client presents the attack at the same places.
/// </summary>
[DataModel.Serialized]
public readonly struct AttackCreatureOp
{
    public readonly CreatureGuid AttackerId;
    public readonly float3 AttackerPosition;
    public readonly CreatureGuid VictimId;
    public readonly float3 VictimPosition;

    public AttackCreatureOp(CreatureGuid attackerId, float3 attackerPosition, CreatureGuid victimId, float3 victimPosition)
    {
        AttackerId = attackerId;
        AttackerPosition = attackerPosition;
        VictimId = victimId;
        VictimPosition = victimPosition;
    }
}
