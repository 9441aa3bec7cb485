/*
 * Holds everything placed inside one 16-unit cubic cell of a board and routes edits, presentation,
 * scripting, fog of war and persistence for that cell. Assets are spread over three groups: a
 * shared inactive set, up to 16 per-client sets indexed by client id, and a list of registered
 * uncommitted transitory sets. Many operations fan out over these groups and merge the resulting
 * Unity job handles, leaving completion to the caller. Presentation-facing calls do nothing, or
 * need a live presentation, until SetPresenter attaches a board presentation, and edits mark that
 * presentation dirty. Saving goes through CollectDataForSector and its collate jobs, while network
 * sync writes a fixed field order that DeserializeForSync reads back in the same order.
 */
using Bounce;
using Bounce.BlobAssets;
using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using static BrSerialize;
using Spaghet.Runtime;
using Spaghet.VM;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;

namespace DataModel
{
    /// <summary>
    /// One cubic cell of the board. It owns native containers (hide volumes, GM block ids, fog
    /// counter, layout id generator, asset sets), so it must be disposed to free them.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("Coord = {Coord}")]
    public class Zone : System.IDisposable, IPresentationOwner
    {
        /// <summary>
        /// Side of the cell in world units. Origin and Bounds are derived from it, so a zone at
        /// coord (1,-1,2) starts at (16,-16,32) and ends at (32,0,48).
        /// </summary>
        public const int SIDE_LENGTH_I = 16;
        public const float SIDE_LENGTH = 16f;
        public const float HALF_SIDE_LENGTH = SIDE_LENGTH / 2;
        public static readonly float3 Size = new float3(SIDE_LENGTH);
        public static readonly int3 SizeI = new int3(SIDE_LENGTH_I);
        /// <summary>
        /// Subdivisions per world unit on each axis for the integer index grid. Y is twice as fine
        /// as X and Z, and ReciprocalIndexScale is (0.5,0.25,0.5).
        /// </summary>
        public static readonly int3 IndexScaleI = new int3(2, 4, 2);
        public static readonly float3 IndexScale = new float3(2f, 4f, 2f);
        public static readonly float3 ReciprocalIndexScale = 1f / IndexScale;
        /// <summary>
        /// Index-grid extent of one zone: 16 * (2,4,2) = (32,64,32). IndexOrigin is coord times
        /// this value, so coord (1,-1,2) gives (32,-64,64).
        /// </summary>
        public static readonly int3 IndexSizeI = SizeI * IndexScaleI;
        public static readonly float3 IndexSize = SizeI * IndexScaleI;
        
        /// <summary>
        /// Packed key from ZoneCode.Encode(Coord). The board's zone dictionary is keyed by it when
        /// zones are deserialized.
        /// </summary>
        public ulong Code { get; }
        public string Name { get; }
        
        private readonly Board _board;
        public readonly short3 Coord;
        private readonly string _profilerName;
        private readonly string _profileNameUpdateScripts;
        
        /// <summary>
        /// Axis-aligned box from Origin to Origin + Size. It is used to decide whether a hide
        /// volume touches this zone.
        /// </summary>
        private readonly Bounds _bounds;
        public Bounds Bounds => _bounds;
        public readonly SubBoardSectorId SubBoardSectorId;
        public readonly SubBoardId SubBoardId;
        public readonly SectorId SectorId;
        public readonly SubSectorId SubSectorId;
        public readonly float3 Origin;
        public int3 IndexOrigin;
        
        /// <summary>
        /// Assets that no client currently owns. It is searched last when looking up by client and
        /// first when looking up by pointer.
        /// </summary>
        public InactiveZoneData InactiveSet;
        /// <summary>
        /// Per-client asset sets, where slot i belongs to the client whose Id is i. Slots stay null
        /// until a client first needs one, so callers must pass a client whose Id is below 16.
        /// </summary>
        private readonly ClientZoneData[] _perClientZoneAssetData = new ClientZoneData[16];

        //Fowdata is optional
        private SubkeyScanMap<int, PartyFowData> _fowData = null;
        /// <summary>
        /// Native shared counter handed to fog jobs. GetAndClearFogModifiedState compares its value
        /// with _lastRegisteredFogUpdateCounter to tell whether fog changed since the last check.
        /// </summary>
        private NativeSharedInt _zoneFogUpdateCounter;
        private int _lastRegisteredFogUpdateCounter;

        /// <summary>
        /// Hide volumes that intersect this zone. SetOrRemoveHideVolume keeps the most recently
        /// added or changed one at index 0.
        /// </summary>
        private NativeList<HideVolume> _localHideVolumes;
        /// <summary>
        /// Set by every hide-volume mutation and cleared only by ApplyHideVolumes. HideVolumesDirty
        /// reports it only while presenting.
        /// </summary>
        private bool _hideVolumesDirty;
            
        private NativeHashSet<NGuid> _gmBlockIds;
        /// <summary>
        /// Source of zone-local layout ids. The first constructor shares one passed in; the second
        /// creates its own, seeded with initialLayoutId, when initializeData is true.
        /// </summary>
        private NativeIdGeneratorInt64 _layoutIdGenerator;

        /// <summary>
        /// Frame number of the last BatchDynamicPass1 that found dynamic content. BatchDynamicPass2
        /// runs only when this equals the current frame.
        /// </summary>
        private int _lastFrameWeRanDynamicPass1 = -1;
        
        /// <summary>
        /// Unlike GetPartyFowData, this never allocates. It is false both when no fog map exists
        /// and when the party has no entry.
        /// </summary>
        public bool HasPartyFowData(int partyId)
        {
            return _fowData != null && _fowData.ContainsKey(partyId);
        }

        /// <summary>
        /// Creates the fog map on first use, with capacity 64, and a fresh PartyFowData for an
        /// unseen party. Callers therefore always get a live entry, and the map stays null for
        /// zones that never touch fog.
        /// </summary>
        private PartyFowData GetPartyFowData(int partyId) {
            if (_fowData == null) {
                _fowData = new SubkeyScanMap<int, PartyFowData>(64);
            }
            if (!_fowData.TryGetValue(partyId, out PartyFowData data)) {
                data = new PartyFowData();
                _fowData[partyId] = data;
            }
            return data;
        }

        /// <summary>
        /// Per-zone presentation spawned by the board presentation. Null means not presenting, and
        /// many members below return early or default in that case.
        /// </summary>
        private IZonePresentation _presentation;
        public bool IsPresenting => _presentation != null;
        public IZonePresentation Presentation => _presentation;

        /// <summary>
        /// A zone that is not presenting is never dirty, whatever its data.
        /// </summary>
        public bool IsDirty => IsPresenting && _presentation.NeedsRebuild;
        public bool HideVolumesDirty => IsPresenting && _hideVolumesDirty;

        private StateMachineManager _stateMachineManagerOrNull;
        /// <summary>
        /// Created on first access, so UpdateScripts, SendScriptMessage and ReceiveMessage always
        /// have a manager. Update and the persistence code read the field instead and skip zones
        /// that never had one.
        /// </summary>
        public StateMachineManager StateMachineManager {
            get {
                if (_stateMachineManagerOrNull == null) {
                    _stateMachineManagerOrNull = new StateMachineManager(Coord);
                }
                return _stateMachineManagerOrNull;
            }
        }

        /// <summary>
        /// Board-level presenter that supplies the ShaderStateManager. SetPresenter compares
        /// against it to avoid redoing work for the same presenter.
        /// </summary>
        private IBoardPresentation _boardPresentation;

        /// <summary>
        /// Registered uncommitted asset sets, each paired with the temp ids it was registered
        /// under. An entry is removed when its id list becomes empty.
        /// </summary>
        private readonly List<(ITransitoryAssets, List<long>)> _uncommitted = new List<(ITransitoryAssets, List<long>)>();

        /// <summary>
        /// Builds a zone that shares a layout id generator and an optional state machine manager
        /// owned elsewhere. It starts with an empty inactive set and no presentation.
        /// </summary>
        public Zone(Board board, short3 coord, NativeIdGeneratorInt64 layoutIdGenerator, StateMachineManager stateMachineManager)
        {
            _board = board;
            Coord = coord;
            Code = ZoneCode.Encode(coord);
            Name = coord.ToString();
            _profilerName = "Zone[" + Name + "]";
            _profileNameUpdateScripts = _profilerName + ".UpdateScripts";
            BoardMath.BaseBoardZoneCoordToInfo(coord, out SubBoardId, out SectorId, out SubSectorId);
            SubBoardSectorId = new SubBoardSectorId(SubBoardId, SectorId);
            Origin = (float3)coord * SIDE_LENGTH;
            IndexOrigin = (int3)coord * IndexSizeI;
            _bounds = CalcBoundsFromCoord(coord);
            _localHideVolumes = new NativeList<HideVolume>(2, Allocator.Persistent);
            _gmBlockIds = new NativeHashSet<NGuid>(2, Allocator.Persistent);
            _layoutIdGenerator = layoutIdGenerator;
            InactiveSet = new InactiveZoneData(true);
            _stateMachineManagerOrNull = stateMachineManager;
            _zoneFogUpdateCounter = new NativeSharedInt(0, Allocator.Persistent);
        }

        /// <summary>
        /// Builds a standalone zone. With initializeData false, the generator and InactiveSet stay
        /// default so deserialization can fill them in afterwards.
        /// </summary>
        public Zone(Board board, short3 coord, IBoardPresentation boardPresentation = null, long initialLayoutId = 0L,
            bool initializeData = true, StateMachineManager stateMachineManager = null)
        {
            _board = board;
            Coord = coord;
            Code = ZoneCode.Encode(coord);
            Name = coord.ToString();
            _profilerName = "Zone[" + Name + "]";
            _profileNameUpdateScripts = _profilerName + ".UpdateScripts";
            BoardMath.BaseBoardZoneCoordToInfo(coord, out SubBoardId, out SectorId, out SubSectorId);
            SubBoardSectorId = new SubBoardSectorId(SubBoardId, SectorId);
            Origin = (float3)coord * SIDE_LENGTH;
            IndexOrigin = (int3)coord * IndexSizeI;
            _bounds = CalcBoundsFromCoord(coord);
            _localHideVolumes = new NativeList<HideVolume>(2, Allocator.Persistent);
            _gmBlockIds = new NativeHashSet<NGuid>(2, Allocator.Persistent);
            // Only this branch creates the generator and inactive set; SetPresenter below relies
            // on the inactive set existing.
            if (initializeData)
            {
                _layoutIdGenerator = new NativeIdGeneratorInt64(initialLayoutId, Allocator.Persistent);
                InactiveSet = new InactiveZoneData(true);
            }

            if (boardPresentation != null)
            {
                // Presenting needs InactiveSet to assign shader state ids, so a presenter without
                // initialized data is rejected.
                if (!initializeData)
                {
                    throw new Exception("you may not both not initialize data and provide a presenter");
                }
                SetPresenter(boardPresentation, board.Time);
            }
            _stateMachineManagerOrNull = stateMachineManager;
            _zoneFogUpdateCounter = new NativeSharedInt(0, Allocator.Persistent);
        }

        /// <summary>
        /// Coord (0,0,0) gives a box from (0,0,0) to (16,16,16); each step in coord moves it by 16
        /// on that axis.
        /// </summary>
        private static Bounds CalcBoundsFromCoord(short3 coord)
        {
            float3 min = (float3)coord * SIDE_LENGTH;
            Bounds bounds = default;
            bounds.SetMinMax(min, min + Size);
            return bounds;
        }

        /// <summary>
        /// Releases per-client sets, fog data, the inactive set, the generator, the state machine
        /// manager and the native containers, then drops the presentation.
        /// </summary>
        public void Dispose()
        {
            foreach (var clientData in _perClientZoneAssetData)
            {
                clientData?.Dispose();
            }
            // Disposes every PartyFowData before clearing the map reference.
            FreeFowData();
            InactiveSet.Dispose();
            _layoutIdGenerator.Dispose();
            _stateMachineManagerOrNull?.Dispose();
            _localHideVolumes.Dispose();
            _gmBlockIds.Dispose();
            _zoneFogUpdateCounter.Dispose();
            if(_presentation != null)
            {
                _presentation.Dispose();
                _presentation = null;
            }
        }
        
        /// <summary>
        /// Uses the field, so a zone that never created a manager does no script work here.
        /// </summary>
        public void Update()
        {
            _stateMachineManagerOrNull?.Update();
        }

        /// <summary>
        /// Switches presenters. It releases shader state ids held under the old presenter, waiting
        /// on those jobs, and disposes the old zone presentation. It then spawns a new presentation
        /// and assigns fresh ids, hide-volume masks and fog under the new presenter. Passing null
        /// just tears presentation down.
        /// </summary>
        public void SetPresenter(IBoardPresentation boardPresentation, float time)
        {
            if (_boardPresentation != boardPresentation)
            {
                // Returning ids must use the old _boardPresentation, which is still assigned at
                // this point; swapping it first would hand the ids to the wrong manager.
                if (IsPresenting)
                {
                    // One handle per possible client slot plus one for the inactive set.
                    int length = _perClientZoneAssetData.Length;
                    using (var handles = new NativeList<JobHandle>(length + 1, Allocator.Temp))
                    {
                        for (int i = 0; i < length; i++)
                        {
                            ClientZoneData data = _perClientZoneAssetData[i];
                            if(data != null)
                            {
                                handles.Add(data.ReturnShaderStateIds(_boardPresentation));
                            }
                        }
                        handles.Add(InactiveSet.ReturnShaderStateIds(_boardPresentation));
                        // Waits synchronously so the old ids are all back before the presentation
                        // they belong to is disposed.
                        JobHandle.CompleteAll(handles);
                    }

                    _presentation.Dispose();
                    _presentation = null;
                }

                // Assigned before spawning so the new presentation and the id assignment below
                // both see the new presenter.
                _boardPresentation = boardPresentation;

                if (_boardPresentation != null && !IsPresenting)
                {
                    var shaderState = _boardPresentation.ShaderStateManager;
                    _presentation = _boardPresentation.SpawnPresentation(this);
                    JobHandle dependsOn = default;
                    
                    // Each client's jobs chain on the previous handle, so the id assignments run
                    // strictly one after another and never touch the shader state manager at the
                    // same time.
                    for (int i = 0; i < _perClientZoneAssetData.Length; i++)
                    {
                        ClientZoneData zasset = _perClientZoneAssetData[i];
                        if(zasset != null)
                        {
                            dependsOn = zasset.AssignShaderStateIds(_boardPresentation, time, dependsOn);
                            dependsOn = zasset.ApplyHideVolumes(shaderState, time, _localHideVolumes, dependsOn);
                        }
                    }
                    dependsOn = InactiveSet.AssignShaderStateIds(_boardPresentation, time, dependsOn);
                    dependsOn = InactiveSet.ApplyHideVolumes(shaderState, time, _localHideVolumes, dependsOn);
                    // Fog presentation needs _presentation to exist, so it comes after
                    // SpawnPresentation.
                    dependsOn = PresentFow(dependsOn);
                    // Completed here so the presentation is fully initialised before being marked
                    // dirty for rebuild.
                    dependsOn.Complete();

                    SetPresentationDirty();
                }
            }
        }

        /// <summary>
        /// Schedules presentation for each party's fog, all starting from dependsOn in parallel. It
        /// returns their combined handle, or dependsOn unchanged when there is no fog or the map is
        /// empty.
        /// </summary>
        private JobHandle PresentFow(JobHandle dependsOn)
        {
            if (_fowData != null) {
                var buffer = _fowData.GetBuffer(out int length);
                using (var handles = new NativeList<JobHandle>(length, Allocator.Temp)) {
                    for (int i = 0; i < length; i++) {
                        JobHandle handle = buffer[i].Item2.Present(_presentation, dependsOn);
                        handles.Add(handle);
                    }
                    // Combining an empty handle list is avoided by returning the input handle.
                    return handles.Length == 0 ? dependsOn : JobHandle.CombineDependencies(handles);
                }
            }
            return dependsOn;
        }

        /// <summary>
        /// Does not schedule any job; it only marks the presentation for rebuild and returns an
        /// empty handle.
        /// </summary>
        public JobHandle InvalidateOneClientsAssetsInPresentation(Client _)
        {
            SetPresentationDirty();
            return default;
        }

        /// <summary>
        /// Appends the inactive set first, then each existing client set in slot order, then every
        /// uncommitted set.
        /// </summary>
        public void ProvideActiveAssetSets(List<IAssetSet> sets)
        {
            sets.Add(InactiveSet);
            int length = _perClientZoneAssetData.Length;
            for (int i = 0; i < length; i++)
            {
                var zassets = _perClientZoneAssetData[i];
                if (zassets != null) sets.Add(zassets);
            }

            length = _uncommitted.Count;
            for (int i = 0; i < length; i++)
            {
                sets.Add(_uncommitted[i].Item1);
            }
        }
        
        /// <summary>
        /// Every edit path funnels through here. It is a no-op when not presenting, so callers need
        /// not check.
        /// </summary>
        private void SetPresentationDirty()
        {
            _presentation?.SetDirty(); // won't do anything if we're not presenting
        }

        /// <summary>
        /// Lazily creates the client's slot, so any call that goes through here allocates a
        /// ClientZoneData for that client even on a pure lookup.
        /// </summary>
        private ClientZoneData ClientZoneAssets(Client client)
        {
            ClientZoneData zassets = _perClientZoneAssetData[client.Id];
            if (zassets == null)
            {
                zassets = new ClientZoneData(client, true);
                _perClientZoneAssetData[client.Id] = zassets;
            }

            return zassets;
        }

        /// <summary>
        /// Does not allocate. A null client or an empty slot both yield false.
        /// </summary>
        private bool TryGetClientZoneAssets(Client client, out ClientZoneData data)
        {
            if (client.IsNull)
            {
                data = null;
                return false;
            }

            data = _perClientZoneAssetData[client.Id];
            return data != null;
        }

        /// <summary>
        /// Schedules highlight updates for the inactive set and every client set, all independent
        /// of each other, plus each uncommitted set. It returns one combined handle, or default
        /// when not presenting.
        /// </summary>
        public JobHandle UpdateHighlight(Bounds searchBound, Bounds newBounds, float time)
        {
            if (!IsPresenting)
            {
                return default;
            }

            var ssm = _boardPresentation.ShaderStateManager;
            JobHandle dependsOn = InactiveSet.UpdateHighlight(searchBound, newBounds, ssm, time);
            for (int i = 0; i < _perClientZoneAssetData.Length; i++)
            {
                ClientZoneData czd = _perClientZoneAssetData[i];
                if (czd != null)
                {
                    JobHandle dependsOn2 = czd.UpdateHighlight(searchBound, newBounds, ssm, time);
                    dependsOn = JobHandle.CombineDependencies(dependsOn, dependsOn2);
                }
            }

            // Uncommitted sets take the raw shader state array rather than the manager.
            ssm.GetIdInternals(out var arrayOfShaderState, out _, out _);
            int length = _uncommitted.Count;
            for (int i = 0; i < length; i++)
            {
                var com = _uncommitted[i].Item1;
                dependsOn = JobHandle.CombineDependencies(com.UpdateHighlight(searchBound, newBounds, time, arrayOfShaderState), dependsOn);
            }
            
            return dependsOn;
        }

        /// <summary>
        /// Runs pass 1 only when both a state machine manager exists and the zone is presenting. It
        /// records the frame when the presentation reports dynamic content, which gates
        /// BatchDynamicPass2 later in the same frame.
        /// </summary>
        public JobHandle BatchDynamicPass1(ShaderStateManager ssm, JobHandle dependsOn)
        {
            if (_stateMachineManagerOrNull != null && IsPresenting) {
                var (output, hasDynamic) = Presentation.BatchDynamicPass1(dependsOn, ssm, StateMachineManager);
                if (hasDynamic) {
                    _lastFrameWeRanDynamicPass1 = Time.frameCount;
                }
                return output;
            }
            return default;
        }

        /// <summary>
        /// Pass 2 depends on data prepared by pass 1 in the same frame. The frame stamp skips it
        /// for zones that had nothing dynamic or were not presenting.
        /// </summary>
        public void BatchDynamicPass2(JobHandle dependsOn)
        {
            //Only run this if we ran Pass1
            if (_lastFrameWeRanDynamicPass1 == Time.frameCount) {
                Presentation.BatchDynamicPass2(dependsOn, StateMachineManager);
            }
        }

        /// <summary>
        /// These rigid-body and motion calls go straight to Presentation without checking, so they
        /// are only valid while the zone is presenting.
        /// </summary>
        public JobHandle WriteStaticRigidBodies(NativeSlice<RigidBody> rigidBodies, int offset, JobHandle dependsOn)
        {
            return Presentation.WriteStaticRigidBodies(rigidBodies, offset, dependsOn);
        }

        public JobHandle WriteDynamicRigidBodies(NativeSlice<RigidBody> rigidBodies, int offset, JobHandle dependsOn)
        {
            return Presentation.WriteDynamicRigidBodies(rigidBodies, offset, dependsOn);
        }

        public JobHandle WriteMotionData(NativeSlice<MotionData> motionDatas, NativeSlice<MotionVelocity> motionVelocities, int offset, JobHandle dependsOn)
        {
            return Presentation.WriteMotionData(motionDatas, motionVelocities, offset, dependsOn);
        }

        /// <summary>
        /// Gives the counts callers need to size the slices passed to the Write methods.
        /// </summary>
        public void GetRigidBodyCounts(out int staticRigidBodyCount, out int dynamicRigidBodyCount)
        {
            Presentation.GetRigidBodyCounts(out staticRigidBodyCount, out dynamicRigidBodyCount);
        }
        
        /// <summary>
        /// Schedules hide-volume masks for the inactive set and every client set in parallel from
        /// dependsOn, then lets the presentation react once all are done. It clears the dirty flag
        /// and returns default when not presenting.
        /// </summary>
        public JobHandle ApplyHideVolumes(JobHandle dependsOn, float time)
        {
            if (!IsPresenting)
            {
                return default;
            }

            var ssm = _boardPresentation.ShaderStateManager;
            JobHandle result = InactiveSet.ApplyHideVolumes(ssm, time, _localHideVolumes, dependsOn);
            
            for (int i = 0; i < _perClientZoneAssetData.Length; i++)
            {
                ClientZoneData czd = _perClientZoneAssetData[i];
                if (czd != null)
                {
                    JobHandle dependsOn2 = czd.ApplyHideVolumes(ssm, time, _localHideVolumes, dependsOn);
                    result = JobHandle.CombineDependencies(result, dependsOn2);
                }
            }

            // Cleared at scheduling time, so a volume changed after this call marks the zone dirty
            // again.
            _hideVolumesDirty = false;
            return Presentation.OnHideVolumesUpdated(ssm, result);
        }

        /// <summary>
        /// Adds or replaces a volume by Id. It returns true when the list changed. With forceDirty,
        /// an identical volume still marks the zone dirty but the method returns false.
        /// </summary>
        public bool SetHideVolume(in HideVolume volume, bool forceDirty)
        {
            var index = FindHideVolumeIndex(volume.Id);
            if (index == -1)
            {
                _localHideVolumes.Add(volume);
                _hideVolumesDirty = true;
                return true;
            }

            if (_localHideVolumes[index] != volume)
            {
                _localHideVolumes[index] = volume;
                _hideVolumesDirty = true;
                return true;
            }

            if (forceDirty)
            {
                _hideVolumesDirty = true;
            }
            return false;
        }
        
        /// <summary>
        /// Keeps the list limited to volumes whose bounds intersect this zone, keeping new or
        /// changed ones at index 0. For [A,B], adding D gives [D,B,A]. For [A,B,C], changing C
        /// gives [C',B,A]. A volume that no longer intersects is removed with swap-back. It returns
        /// true only when the list changed.
        /// </summary>
        public bool SetOrRemoveHideVolume(ref HideVolume volume)
        {
            var index = FindHideVolumeIndex(volume.Id);
            // Bounds overlap is the only test for whether the volume belongs in this zone's list.
            bool isCloseToUs = volume.Bounds.Intersects(_bounds);
            if (index == -1) {
                if (isCloseToUs) {
                    // The old first element is moved to the end so the new volume can take index 0
                    // without losing anything.
                    if (_localHideVolumes.Length > 0) {
                        _localHideVolumes.Add(_localHideVolumes[0]);
                        _localHideVolumes[0] = volume;
                        _hideVolumesDirty = true;
                        return true;
                    } else {
                        _localHideVolumes.Add(volume);
                        _hideVolumesDirty = true;
                        return true;
                    }
                }
            } else {
                // An unchanged volume that still intersects leaves the list alone and falls
                // through to return false.
                if (isCloseToUs) { //Exists & should exist
                    if (_localHideVolumes[index] != volume) { //Exists & is different
                        // Swaps the old first element into the changed volume's slot; when index
                        // is 0 the new value simply overwrites it.
                        if (index != 0) {
                            _localHideVolumes[index] = _localHideVolumes[0];
                        }
                        _localHideVolumes[0] = volume;
                        _hideVolumesDirty = true;
                        return true;
                    }
                } else {
                    //Remove
                    _localHideVolumes.RemoveAtSwapBack(index);
                    _hideVolumesDirty = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Lets callers force reapplication without changing any volume.
        /// </summary>
        public void SetHideVolumesDirty() {
            _hideVolumesDirty = true;
        }

        /// <summary>
        /// Swap-back removal does not keep order, so the volume previously last takes the removed
        /// slot.
        /// </summary>
        public bool RemoveHideVolume(ref HideVolume volume)
        {
            var index = FindHideVolumeIndex(volume.Id);
            if (index != -1)
            {
                _localHideVolumes.RemoveAtSwapBack(index);
                _hideVolumesDirty = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Linear search by Id, returning -1 when absent. The list is expected to stay small,
        /// starting at capacity 2.
        /// </summary>
        private int FindHideVolumeIndex(NGuid id)
        {
            var count = _localHideVolumes.Length;
            for (int i = 0; i < count; i++)
            {
                if (_localHideVolumes[i].Id == id)
                {
                    return i;
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Passes this zone's inactive set to the client's data, creating the client slot if it did
        /// not exist, then marks the presentation for rebuild.
        /// </summary>
        public void MakeInactive(Client client)
        {
            ClientZoneAssets(client).MakeInactive(InactiveSet, IsPresenting);
            
            SetPresentationDirty();
        }

        /// <summary>
        /// Schedules one visitor job for the inactive set and two per existing client set (active
        /// and undone-deleted). None of them has a dependency, and all handles are appended to
        /// jobHandles for the caller to complete. Each job gets its own copy of the unmanaged
        /// visitor struct, so results must come back through native containers it holds.
        /// </summary>
        public void VisitAllPresentedAssetsInBounds<T> 
            (NativeList<JobHandle> jobHandles, Bounds bounds, T visitor, ShaderStateManager ssm, float time)
            where T : unmanaged, PlacableVisitor<T>
        {
            // Only the raw shader state array is needed by the jobs; the other two outputs are
            // discarded.
            ssm.GetIdInternals(out var arrayOfShaderState, out _, out _);

            var calcInactiveTransformsBoundsJob = ClientZoneJobs.VisitPlaceablesJob<T>.Create(
                InactiveSet.Layouts.AsArray(), InactiveSet.Placeables.ActiveAsArray(), bounds, time, arrayOfShaderState, visitor);
            var inactiveHandle = default(JobHandle);
            inactiveHandle = calcInactiveTransformsBoundsJob.Schedule(inactiveHandle);
            jobHandles.Add(inactiveHandle);
            
            // Reads the per-client array through a local alias.
            var aem = _perClientZoneAssetData;
            {
                var count = aem.Length;
                for (int i = 0; i < count; i++)
                {
                    var da = aem[i];
                    if (da != null)
                    {
                        var calcClientTransformBoundsJob = ClientZoneJobs.VisitPlaceablesJob<T>.Create(
                            da.ActiveLayouts.AsArray(), da.Placeables.ActiveAsArray(), bounds, time,
                            arrayOfShaderState, visitor);
                        var handle = default(JobHandle);
                        handle = calcClientTransformBoundsJob.Schedule(handle);
                        jobHandles.Add(handle);
                                
                        // Undone-deleted assets are visited too, so assets restored by undo count
                        // as present.
                        var calcClientTransformBoundsUndoneDeletedJob = ClientZoneJobs.VisitPlaceablesJob<T>.Create(
                            da.UndoneDeletedLayouts.AsArray(), da.UndoneDeletedTransforms.ActiveAsArray(), bounds, time,
                            arrayOfShaderState, visitor);
                        handle = default;
                        handle = calcClientTransformBoundsUndoneDeletedJob.Schedule(handle);
                        jobHandles.Add(handle);
                    }
                }
            }
        }

        /// <summary>
        /// Client.Null searches only the inactive set. Any other owner searches that client's
        /// active set, then its undone-deleted set, then the inactive set, stopping at the first
        /// match. The lookup creates the owner's slot if it was missing.
        /// </summary>
        public bool TryGetPlaceableRef(Client owner, uint zoneLocalLayoutId, int shaderStateId, out PlaceableRef placeableRef)
        {
            if (owner == Client.Null)
            {
                return TryGetPlaceableRefImpl(InactiveSet.Layouts.AsArray(), InactiveSet.Placeables.FullAsArray(), zoneLocalLayoutId, shaderStateId, out placeableRef);
            }

            var data = ClientZoneAssets(owner);
            return TryGetPlaceableRefImpl(data.ActiveLayouts.AsArray(), data.Placeables.FullAsArray(), zoneLocalLayoutId, shaderStateId, out placeableRef)
                   || TryGetPlaceableRefImpl(data.UndoneDeletedLayouts.AsArray(), data.UndoneDeletedTransforms.FullAsArray(), zoneLocalLayoutId, shaderStateId, out placeableRef)
                   || TryGetPlaceableRefImpl(InactiveSet.Layouts.AsArray(), InactiveSet.Placeables.FullAsArray(), zoneLocalLayoutId, shaderStateId, out placeableRef);
        }
        
        /// <summary>
        /// Assets are stored flattened in layout order, so for layouts that do not match,
        /// assetIndex is moved past their AssetCount to reach the next layout's first asset. Within
        /// a matching layout it compares each asset's ShaderStateId and returns a reference built
        /// from the element pointer.
        /// </summary>
        private unsafe bool TryGetPlaceableRefImpl(NativeArray<PlaceableLayout> layouts, NativeArray<Placeable> assets, uint zoneLocalLayoutId, int shaderStateId, out PlaceableRef tileRef)
        {
            int assetIndex = 0;
            for (int i = 0; i < layouts.Length; i++)
            {
                if (layouts[i].CzaLocalUniqueId == zoneLocalLayoutId)
                {
                    var count = layouts[i].AssetCount;
                    for (int j = 0; j < count; j++)
                    {
                        if (assets[assetIndex].ShaderStateId == shaderStateId)
                        {
                            tileRef = new PlaceableRef(assets.UnsafeElementPtr(assetIndex));
                            return true;
                        }
                        assetIndex++;
                    }
                }

                assetIndex += layouts[i].AssetCount;
            }

            tileRef = default;
            return false;
        }

        /// <summary>
        /// Finds which collection a raw Placeable pointer lies in by address range. It checks the
        /// inactive set, then each client's active and undone-deleted arrays, then each uncommitted
        /// set. It reports the layout owning that asset and the client slot; the inactive set
        /// reports Client.Null.
        /// </summary>
        internal unsafe bool TryGetAssetInfoFromPointer(Placeable* ptr, out Zone zone, out PlaceableLayout* layoutPtr, out Client lastOwner)
        {
            // IndexOfAsset turns the pointer into a flattened index, which is then mapped back to
            // the layout containing it.
            var flattenedAssetIndex = IndexOfAsset(ptr, InactiveSet.Placeables.FullAsArray());
            if (flattenedAssetIndex != -1) {
                layoutPtr = FindLocalLayoutIdForLayoutContainingAssetIndex(InactiveSet.Layouts, flattenedAssetIndex);
                BDebug.AssertHard(layoutPtr != null, "Couldn't find asset in layout of collection we were sure contained it");
                zone = this;
                lastOwner = Client.Null;
                return true;
            }

            var ownersCount = _perClientZoneAssetData.Length;
            for (int i = 0; i < ownersCount; i++) {
                var assets = _perClientZoneAssetData[i];
                if (assets != null) {
                    flattenedAssetIndex = IndexOfAsset(ptr, assets.Placeables.FullAsArray());

                    if (flattenedAssetIndex != -1) {
                        layoutPtr = FindLocalLayoutIdForLayoutContainingAssetIndex(assets.ActiveLayouts, flattenedAssetIndex);
                        BDebug.AssertHard(layoutPtr != null, "Couldn't find asset in layout of collection we were sure contained it");
                        zone = this;
                        lastOwner = new Client((byte)i);
                        return true;
                    }
                    flattenedAssetIndex = IndexOfAsset(ptr, assets.UndoneDeletedTransforms.FullAsArray());
                    if (flattenedAssetIndex != -1) {
                        layoutPtr = FindLocalLayoutIdForLayoutContainingAssetIndex(assets.UndoneDeletedLayouts, flattenedAssetIndex);
                        BDebug.AssertHard(layoutPtr != null, "Couldn't find asset in layout of collection we were sure contained it");
                        zone = this;
                        lastOwner = new Client((byte)i);
                        return true;
                    }
                }
            }

            // Uncommitted sets resolve the pointer themselves through
            // TryGetAssetLayoutFromPointer.
            ownersCount = _uncommitted.Count;
            for (int i = 0; i < ownersCount; i++)
            {
                if (_uncommitted[i].Item1.TryGetAssetLayoutFromPointer(ptr, out layoutPtr))
                {
                    BDebug.AssertHard(layoutPtr != null, "Couldn't find asset in layout of collection we were sure contained it");
                    zone = this;
                    lastOwner = new Client((byte)i);
                    return true;
                }
            }
            zone = null;
            layoutPtr = null;
            lastOwner = Client.Null;
            return false;
        }

        /// <summary>
        /// Walks layouts subtracting each AssetCount until the index falls inside one. For counts
        /// 4, 2, 5 and index 5: 5 is not below 4 so it becomes 1, and 1 is below 2, so layout 1 is
        /// returned. An index past the total yields null.
        /// </summary>
        internal static unsafe PlaceableLayout* FindLocalLayoutIdForLayoutContainingAssetIndex(
            NativeArray<PlaceableLayout> layouts, int assetIndex)
        {
            var count = layouts.Length;
            for (int i = 0; i < count; i++)
            {
                var assetCount = layouts[i].AssetCount;
                if (assetIndex < assetCount)
                {
                    return layouts.UnsafeElementPtr(i);
                }

                assetIndex -= assetCount;
            }

            return null;
        }

        /// <summary>
        /// Address arithmetic over the array's contiguous buffer. With the first element at address
        /// A and each Placeable taking s bytes, a pointer A + 3s yields 3. Any address outside [A,
        /// A + Length * s) yields -1.
        /// </summary>
        internal static unsafe int IndexOfAsset(void* assetPtr, NativeArray<Placeable> assets)
        {
            ulong assetAddr = (ulong)assetPtr;
            ulong assetsAddr = (ulong)assets.UnsafeReadOnlyElementPtr(0);
            int assetSize = sizeof(Placeable);
            // The upper bound is exclusive, so a pointer one element past the end is not counted
            // as inside.
            if (assetAddr >= assetsAddr && assetAddr < (ulong)((long)assetsAddr + assets.Length * assetSize))
            {
                return (int)((assetAddr - assetsAddr) / (ulong) assetSize);
            }

            return -1;
        }

        /// <summary>
        /// Goes through the lazy property, so a zone without a manager gets an empty one created
        /// here.
        /// </summary>
        public void UpdateScripts(Board board)
        {
            StateMachineManager.StepManager(board);
        }

        /// <summary>
        /// Queues the message on the manager and asks the board to include this zone in its next
        /// script update pass.
        /// </summary>
        public void SendScriptMessage(ref LocalMessageToScript message)
        {
            StateMachineManager.PushMessage(message);
            _board.EnqueueForScriptUpdate(this);
        }
        
        /// <summary>
        /// The script id filled in by the manager is not used here.
        /// </summary>
        public void ReceiveMessage(in StateMessage msg, bool resetLocalTime) {
            UniqueScriptId scriptId = default;
            StateMachineManager.ReceiveMessage(in msg, resetLocalTime, ref scriptId);
        }
        
        /// <summary>
        /// Searches the client's own set first and falls back to the inactive set. A null client
        /// goes straight to the inactive set.
        /// </summary>
        public bool FindHistoryIdsForAsset(Client client, uint layoutId, int primaryShaderStateId, out HistoryIds historyIds)
        {
            if (!client.IsNull && ClientZoneAssets(client).LocalFindHistoryIdsForAsset(layoutId, primaryShaderStateId, out historyIds))
            {
                return true;
            }

            return InactiveSet.LocalFindHistoryIdsForAsset(layoutId, primaryShaderStateId, out historyIds);
        }
        
        /// <summary>
        /// Deletes one committed asset and returns the removed placeables and layouts for undo.
        /// Lists for other owners are always allocated. The acting-client lists are created only
        /// when the sender owns the asset and stay default otherwise. Ownership of all created
        /// lists passes to deletedSubsetOfAssets.
        /// </summary>
        public JobHandle DeleteSingleAsset(HistoryIds ids, Client clientWhoSentTheAction, Client clientWhoOwnsTheAsset, 
            Selection assetAttrs, out DeletedSubsetOfAssets deletedSubsetOfAssets)
        {
            BDebug.AssertHard(ids.IsCommitted);
            
            NativeGreedyList<Placeable> actingClientsTransforms = default;
            NativeList<PlaceableLayout> actingClientsAssetToLayoutMapping = default;
            // Persistent allocation because these lists live on in undo history beyond this frame.
            var otherClientsTransforms = new NativeGreedyList<Placeable>(30, Allocator.Persistent);
            var otherClientsLayouts = new NativeList<PlaceableLayout>(30, Allocator.Persistent);

            var dependsOn = default(JobHandle);
            
            // For an asset with no owner, only the inactive set below takes part.
            if (!clientWhoOwnsTheAsset.IsNull)
            {
                var weAreActing = clientWhoSentTheAction == clientWhoOwnsTheAsset;
                var zassets = ClientZoneAssets(clientWhoOwnsTheAsset);
                if (weAreActing)
                {
                    actingClientsTransforms = new NativeGreedyList<Placeable>(30, Allocator.Persistent);
                    actingClientsAssetToLayoutMapping = new NativeList<PlaceableLayout>(30, Allocator.Persistent);
                    dependsOn = zassets.DeleteOwnSingleAsset(InactiveSet, assetAttrs, _layoutIdGenerator, actingClientsTransforms, actingClientsAssetToLayoutMapping);
                }
                else
                {
                    dependsOn = zassets.DeleteOthersSingleAsset(InactiveSet, assetAttrs, _layoutIdGenerator, otherClientsTransforms, otherClientsLayouts);
                }
            }
            
            // The inactive set always runs, chained after any client deletion, and writes into the
            // other-owners lists.
            dependsOn = InactiveSet.DeleteSingleAsset(assetAttrs, _layoutIdGenerator, otherClientsTransforms, otherClientsLayouts, dependsOn);
            deletedSubsetOfAssets = new DeletedSubsetOfAssets
            {
                ActingClientsTransforms = actingClientsTransforms,
                ActingClientsAssetToLayoutMapping = actingClientsAssetToLayoutMapping,
                OtherClientsTransforms = otherClientsTransforms,
                OtherClientsLayouts = otherClientsLayouts,
            };
            SetPresentationDirty();
            return dependsOn;
        }

        /// <summary>
        /// Deletes committed assets inside selection across every client set and the inactive set,
        /// all chained on one handle. The four result lists are allocated only once some set has
        /// active assets. A record is added to destination, with its handle appended to jobHandles,
        /// only when something was allocated, so empty zones add nothing.
        /// </summary>
        public void DeleteIntersectingSelection(HistoryIds ids, Client client, Selection selection,
            List<(Zone, DeletedSubsetOfAssets)> destination, NativeList<JobHandle> jobHandles)
        {
            BDebug.AssertHard(ids.IsCommitted);
            
            NativeGreedyList<Placeable> actingClientsTransforms = default;
            NativeList<PlaceableLayout> actingClientsAssetToLayoutMapping = default;
            NativeGreedyList<Placeable> otherClientsTransforms = default;
            NativeList<PlaceableLayout> otherClientsLayouts = default;
            JobHandle jobHandle = default;
            // The acting client's active assets go to the acting lists, while its undone-deleted
            // assets and every other client's assets go to the other-owners lists.
            for (int i = 0; i < _perClientZoneAssetData.Length; i++)
            {
                ClientZoneData clientData = _perClientZoneAssetData[i];
                if (clientData != null)
                {
                    if (i == client.Id)
                    {
                        var needList = false;
                        if (clientData.Placeables.ActiveLength > 0)
                        {
                            if (!actingClientsTransforms.IsCreated) {
                                actingClientsTransforms = new NativeGreedyList<Placeable>(30, Allocator.Persistent);
                                actingClientsAssetToLayoutMapping = new NativeList<PlaceableLayout>(30, Allocator.Persistent);
                            }

                            needList = true;
                        }
                        // The acting client's undone-deleted assets are collected into the
                        // other-owners lists, so they are allocated here too.
                        if (clientData.UndoneDeletedTransforms.ActiveLength > 0)
                        {
                            if (!otherClientsTransforms.IsCreated) {
                                otherClientsTransforms = new NativeGreedyList<Placeable>(30, Allocator.Persistent);
                                otherClientsLayouts = new NativeList<PlaceableLayout>(30, Allocator.Persistent);
                            }

                            needList = true;
                        }

                        // The flags passed are false, true for the acting client; the
                        // ClientZoneData call receives both list pairs.
                        if (needList) {
                            jobHandle = clientData.DeleteIntersectingSelection(InactiveSet, selection,
                                false, true,
                                actingClientsTransforms, actingClientsAssetToLayoutMapping,
                                otherClientsTransforms, otherClientsLayouts,
                                _layoutIdGenerator,
                                jobHandle);
                        }
                    }
                    else if (clientData.Placeables.ActiveLength > 0 || clientData.UndoneDeletedTransforms.ActiveLength > 0)
                    {
                        if (!otherClientsTransforms.IsCreated) {
                            otherClientsTransforms = new NativeGreedyList<Placeable>(30, Allocator.Persistent);
                            otherClientsLayouts = new NativeList<PlaceableLayout>(30, Allocator.Persistent);
                        }

                        // Other clients pass the other-owners pair in both positions, so
                        // everything they lose is recorded as belonging to others.
                        jobHandle = clientData.DeleteIntersectingSelection(InactiveSet, selection,
                            true, false,
                            otherClientsTransforms, otherClientsLayouts,
                            otherClientsTransforms, otherClientsLayouts,
                            _layoutIdGenerator,
                            jobHandle);
                    }
                }
            }

            // The inactive set only contributes when it has active placeables, which avoids
            // allocating lists for it otherwise.
            if (InactiveSet.Placeables.ActiveLength > 0)
            {
                if (!otherClientsTransforms.IsCreated) {
                    otherClientsTransforms = new NativeGreedyList<Placeable>(30, Allocator.Persistent);
                    otherClientsLayouts = new NativeList<PlaceableLayout>(30, Allocator.Persistent);
                }
                jobHandle = InactiveSet.DeleteIntersectingSelection(selection, otherClientsTransforms, otherClientsLayouts, _layoutIdGenerator, jobHandle);
            }

            // Checking IsCreated on both pairs tells whether any branch above scheduled work.
            if (actingClientsTransforms.IsCreated || otherClientsTransforms.IsCreated) {
                destination.Add((this, new DeletedSubsetOfAssets
                {
                    ActingClientsTransforms = actingClientsTransforms,
                    ActingClientsAssetToLayoutMapping = actingClientsAssetToLayoutMapping,
                    OtherClientsTransforms = otherClientsTransforms,
                    OtherClientsLayouts = otherClientsLayouts,
                }));
                jobHandles.Add(jobHandle);
            }
            // Marked dirty even when nothing matched; this is harmless because it only triggers a
            // rebuild.
            SetPresentationDirty();
        }

        /// <summary>
        /// Hands the stored deleted subset back to the client's set. Hide volumes and the shader
        /// state manager are passed so restored assets can be presented right away when presenting.
        /// </summary>
        public JobHandle UndoDeleteMatching(HistoryIds ids, Client client, DeletedSubsetOfAssets deleted, float time, JobHandle dependsOn)
        {
            BDebug.AssertHard(ids.IsCommitted);
            SetPresentationDirty();
            return ClientZoneAssets(client).UndoDeleteMatching(ids, deleted, 
                IsPresenting, _boardPresentation?.ShaderStateManager, time, _localHideVolumes, dependsOn);
        }

        /// <summary>
        /// Redo only needs the stored subset; it does not take a time or presentation state.
        /// </summary>
        public JobHandle RedoDeleteMatching(HistoryIds ids, Client client, DeletedSubsetOfAssets deleted)
        {
            BDebug.AssertHard(ids.IsCommitted);
            SetPresentationDirty();
            return ClientZoneAssets(client).RedoDeleteMatching(deleted);
        }

        /// <summary>
        /// Same shape as DeleteIntersectingSelection, but it picks assets by history point instead
        /// of by selection, and also passes IsPresenting to the client sets.
        /// </summary>
        public void DeleteInTime(HistoryIds ids, Client client, HistoryIds pointInTime,
            List<(Zone, DeletedSubsetOfAssets)> destination, NativeList<JobHandle> jobHandles)
        {
            BDebug.AssertHard(ids.IsCommitted);
            
            NativeGreedyList<Placeable> actingClientsTransforms = default;
            NativeList<PlaceableLayout> actingClientsAssetToLayoutMapping = default;
            NativeGreedyList<Placeable> otherClientsTransforms = default;
            NativeList<PlaceableLayout> otherClientsLayouts = default;
            JobHandle jobHandle = default;
            for (int i = 0; i < _perClientZoneAssetData.Length; i++)
            {
                ClientZoneData clientData = _perClientZoneAssetData[i];
                if (clientData != null)
                {
                    if (i == client.Id)
                    {
                        var needList = false;
                        if (clientData.Placeables.ActiveLength > 0)
                        {
                            if (!actingClientsTransforms.IsCreated) {
                                actingClientsTransforms = new NativeGreedyList<Placeable>(30, Allocator.Persistent);
                                actingClientsAssetToLayoutMapping = new NativeList<PlaceableLayout>(30, Allocator.Persistent);
                            }

                            needList = true;
                        }
                        if (clientData.UndoneDeletedTransforms.ActiveLength > 0)
                        {
                            if (!otherClientsTransforms.IsCreated) {
                                otherClientsTransforms = new NativeGreedyList<Placeable>(30, Allocator.Persistent);
                                otherClientsLayouts = new NativeList<PlaceableLayout>(30, Allocator.Persistent);
                            }

                            needList = true;
                        }

                        if (needList) {
                            // Acting client: its active assets go to the acting lists and its
                            // undone-deleted ones to the other-owners lists.
                            jobHandle = clientData.DeleteInTime(InactiveSet, pointInTime,
                                false, true,
                                actingClientsTransforms, actingClientsAssetToLayoutMapping,
                                otherClientsTransforms, otherClientsLayouts,
                                _layoutIdGenerator,
                                jobHandle, IsPresenting);
                        }
                    }
                    else if (clientData.Placeables.ActiveLength > 0 || clientData.UndoneDeletedTransforms.ActiveLength > 0)
                    {
                        if (!otherClientsTransforms.IsCreated) {
                            otherClientsTransforms = new NativeGreedyList<Placeable>(30, Allocator.Persistent);
                            otherClientsLayouts = new NativeList<PlaceableLayout>(30, Allocator.Persistent);
                        }

                        // Other clients write into the other-owners pair in both positions.
                        jobHandle = clientData.DeleteInTime(InactiveSet, pointInTime,
                            true, false,
                            otherClientsTransforms, otherClientsLayouts,
                            otherClientsTransforms, otherClientsLayouts,
                            _layoutIdGenerator,
                            jobHandle, IsPresenting);
                    }
                }
            }

            if (InactiveSet.Placeables.ActiveLength > 0)
            {
                if (!otherClientsTransforms.IsCreated) {
                    otherClientsTransforms = new NativeGreedyList<Placeable>(30, Allocator.Persistent);
                    otherClientsLayouts = new NativeList<PlaceableLayout>(30, Allocator.Persistent);
                }
                jobHandle = InactiveSet.DeleteInTime(pointInTime, otherClientsTransforms, otherClientsLayouts, _layoutIdGenerator, jobHandle);
            }

            if (actingClientsTransforms.IsCreated || otherClientsTransforms.IsCreated) {
                destination.Add((this, new DeletedSubsetOfAssets
                {
                    ActingClientsTransforms = actingClientsTransforms,
                    ActingClientsAssetToLayoutMapping = actingClientsAssetToLayoutMapping,
                    OtherClientsTransforms = otherClientsTransforms,
                    OtherClientsLayouts = otherClientsLayouts,
                }));
                jobHandles.Add(jobHandle);
            }
            SetPresentationDirty();
        }

        /// <summary>
        /// Also passes the layout id generator, unlike UndoDeleteMatching.
        /// </summary>
        public JobHandle UndoDeleteInTime(HistoryIds ids, Client client, DeletedSubsetOfAssets deleted, float time, JobHandle dependsOn)
        {
            BDebug.AssertHard(ids.IsCommitted);
            SetPresentationDirty();
            return ClientZoneAssets(client).UndoDeleteInTime(ids, deleted, 
                IsPresenting, _boardPresentation?.ShaderStateManager, time, _localHideVolumes, _layoutIdGenerator, dependsOn);
        }

        /// <summary>
        /// Passes IsPresenting so the client set can choose whether to touch shader state.
        /// </summary>
        public JobHandle RedoDeleteInTime(HistoryIds ids, Client client, DeletedSubsetOfAssets deleted)
        {
            BDebug.AssertHard(ids.IsCommitted);
            SetPresentationDirty();
            return ClientZoneAssets(client).RedoDeleteInTime(deleted, IsPresenting);
        }

        /// <summary>
        /// Schedules copy extraction for every existing client set in sequence, then the inactive
        /// set if it has active placeables. Results accumulate into the shared copied map, totals
        /// and per-zone minimum positions.
        /// </summary>
        public JobHandle CopyIntersecting(Client client, Selection selection, 
            NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied, NativeHashMap<NGuid, int> copiedAssetsTotals, NativeArray<float3> minPosPerZone, 
            JobHandle dependsOn)
        {
            int zoneCount = _perClientZoneAssetData.Length;
            for (int i = 0; i < zoneCount; i++)
            {
                // The flag named mine is true for every slot except the given client's own.
                var mine = !(i == client.Id);
                ClientZoneData zoneData = _perClientZoneAssetData[i];
                if (zoneData != null)
                {
                    dependsOn = zoneData.CopyIntersecting(selection, mine, copied, copiedAssetsTotals,
                        minPosPerZone, dependsOn);
                }
            }

            // The inactive set is skipped when it has no active placeables, saving a job.
            if (InactiveSet.Placeables.ActiveLength > 0)
            {
                dependsOn = InactiveSet.CopyIntersecting(selection, copied, copiedAssetsTotals, minPosPerZone, dependsOn);
            }

            return dependsOn;
        }
        
        /// <summary>
        /// Same as CopyIntersecting, but it selects assets by history point instead of by
        /// selection.
        /// </summary>
        public JobHandle CopyInTime(Client client, HistoryIds pointInTime,  
            NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy> copied, NativeHashMap<NGuid, int> copiedAssetsTotals, NativeArray<float3> minPosPerZone, 
            JobHandle dependsOn)
        {
            int zoneCount = _perClientZoneAssetData.Length;
            for (int i = 0; i < zoneCount; i++)
            {
                var mine = !(i == client.Id);
                ClientZoneData zoneData = _perClientZoneAssetData[i];
                if (zoneData != null)
                {
                    dependsOn = zoneData.CopyInTime(pointInTime, mine, copied, copiedAssetsTotals, 
                        minPosPerZone, dependsOn);
                }
            }

            if (InactiveSet.Placeables.ActiveLength > 0)
            {
                dependsOn = InactiveSet.CopyInTime(pointInTime, copied, copiedAssetsTotals, minPosPerZone, dependsOn);
            }

            return dependsOn;
        }

        /// <summary>
        /// Pastes into the given client's set. It passes the zone's coord, bounds, hide volumes and
        /// generator so pasted assets get local ids and hide masks. It marks the presentation dirty
        /// only for committed history ids.
        /// </summary>
        public JobHandle PasteCopied(HistoryIds ids, Client client, Copied copied, float3 position, byte angleI, 
            NativeFixedStack<short3>.ParallelPusher zonePusher, float time, NativeArray<ulong> debugIds, out NativeGreedyList<Placeable> transforms, out NativeList<PlaceableLayout> layouts)
        {
            var result = ClientZoneAssets(client).PasteCopied(_boardPresentation, Coord, IsPresenting, _layoutIdGenerator, InactiveSet,
                ids, copied, StateMachineManager, _bounds, 
                position, angleI, zonePusher, _localHideVolumes, time, debugIds, out transforms, out layouts);
            // Uncommitted pastes live in transitory sets that are registered separately, so they
            // do not dirty the zone presentation here.
            if (ids.IsCommitted)
            {
                SetPresentationDirty();
            }

            return result;
        }

        /// <summary>
        /// Moves a previously uncommitted paste's placeables and layouts into the client's
        /// committed data.
        /// </summary>
        public void CommitAddingOfAssets(HistoryIds ids, Client client, AddedAssets paste, float time)
        {
            BDebug.AssertHard(ids.IsCommitted);
            SetPresentationDirty();
            ClientZoneAssets(client).CommitAddingOfAssets(ids,
                _boardPresentation, IsPresenting, time, InactiveSet, paste.UncommittedTransforms, paste.UncommittedLayouts);
        }

        /// <summary>
        /// Places one asset for the client. The hide mask is computed up front from this zone's
        /// volumes and the selection bounds. The presentation is dirtied only for committed ids.
        /// </summary>
        public void AddAsset(HistoryIds ids, Client client, NGuid assetId, byte angleI, Bounds selectionBounds,
            float3 worldOrigin, float time, ShaderState.DropInAnimationKind dropIn, ulong debugId, out NativeGreedyList<Placeable> assets, out NativeList<PlaceableLayout> layouts)
        {
            // Only volumes stored in this zone are considered, so hide volumes from neighbouring
            // zones do not affect the mask.
            var hideMask = AssetHelperTasks.ComputeHideMask(_localHideVolumes, selectionBounds);
            ClientZoneAssets(client).AddAsset(_boardPresentation, InactiveSet, ids,
                assetId, angleI, selectionBounds, worldOrigin, hideMask,
                StateMachineManager, IsPresenting, _layoutIdGenerator, time, dropIn, debugId, out assets, out layouts);
            if (ids.IsCommitted)
            {
                SetPresentationDirty();
            }
        }

        /// <summary>
        /// Places a grid of one asset (assetsCount along each axis at assetIndexStride) under a
        /// single new layout id. The presentation is dirtied only for committed ids.
        /// </summary>
        public JobHandle AddAssets(HistoryIds ids, Client client, NGuid assetId, float3 rotatedAssetSize, int3 assetIndexStride, int3 assetsCount, byte angle, int3 localTileIndexI, int3 zoneIndexOriginI,
            float time, ulong debugId, out NativeGreedyList<Placeable> assets, out NativeList<PlaceableLayout> layouts)
        {
            // The 64-bit generator value is cast to uint, so only its low 32 bits become the
            // layout id.
            var layoutId = (uint)_layoutIdGenerator.GenId();
            var result = ClientZoneAssets(client).AddAssets(_boardPresentation, 
                InactiveSet, IsPresenting, ids, assetId, rotatedAssetSize, assetIndexStride, assetsCount, angle, localTileIndexI, zoneIndexOriginI, 
                Coord, StateMachineManager, layoutId, time, _layoutIdGenerator, _localHideVolumes, debugId,  out assets, out layouts);
            if (ids.IsCommitted)
            {
                SetPresentationDirty();
            }

            return result;
        }

        /// <summary>
        /// Requires committed ids and reverses the client's last add.
        /// </summary>
        public void UndoAddCommitted(HistoryIds ids, Client client)
        {
            BDebug.AssertHard(ids.IsCommitted);
            SetPresentationDirty();
            ClientZoneAssets(client).UndoAdd();
        }

        /// <summary>
        /// The drop-in animation plays only when both presenting and redropIn are true.
        /// </summary>
        public JobHandle RedoAddCommitted(HistoryIds ids, Client client, bool redropIn, float time)
        {
            BDebug.AssertHard(ids.IsCommitted);
            SetPresentationDirty();
            // The drop-in flag combines presentation state and the caller's request.
            return ClientZoneAssets(client).RedoAdd(ids, _boardPresentation, IsPresenting && redropIn, time);
        }

        /// <summary>
        /// Disables a layout in both the uncommitted sets and the client's committed active
        /// layouts. The two jobs run independently and their handles are combined.
        /// </summary>
        public JobHandle DisableLocallyAddedLayout(HistoryIds ids, Client localClient, uint layoutId, JobHandle dependsOn)
        {
            var data = ClientZoneAssets(localClient);
            SetPresentationDirty();
            // The uncommitted part starts from default and does not wait on dependsOn.
            var disableUncommittedLayout = DisableUncommittedLayout(ids, layoutId, default);
            var disableCommittedLayout = ClientZoneJobs.DisableLayoutJob.Create(data.ActiveLayouts, layoutId, ids.LocalHistoryId)
                .Schedule(dependsOn);
            return JobHandle.CombineDependencies(disableUncommittedLayout, disableCommittedLayout);
        }

        /// <summary>
        /// Temporarily disables one asset for an uncommitted action, tagged with disabledId. The
        /// owner's set runs when there is one, and the inactive set runs in parallel when it has
        /// active placeables.
        /// </summary>
        public JobHandle DisableSingleAsset(HistoryIds ids, Client clientWhoSentTheAction, Client clientWhoOwnsTheAsset,
            Selection assetAttrs, uint disabledId)
        {
            // Disable paths require uncommitted ids, which is the opposite of the delete paths.
            BDebug.AssertHard(!ids.IsCommitted);

            var dependsOn = default(JobHandle);
            if (!clientWhoOwnsTheAsset.IsNull)
            {
                var weAreActing = clientWhoSentTheAction == clientWhoOwnsTheAsset;
                var zassets = ClientZoneAssets(clientWhoOwnsTheAsset);
                // The last flag is true when the owner is someone other than the sender.
                dependsOn = zassets.DisableSingleAsset(assetAttrs, disabledId, !weAreActing);
            }

            // This job is combined rather than chained, so it does not wait for the client job.
            if (InactiveSet.Placeables.ActiveLength > 0)
            {
                dependsOn = JobHandle.CombineDependencies(InactiveSet.DisableSingleAsset(assetAttrs, disabledId), dependsOn);
            }

            SetPresentationDirty();
            return dependsOn;
        }

        /// <summary>
        /// Disables every asset inside selection in client sets, the inactive set and uncommitted
        /// sets, tagging them with disabledId. Every handle is appended to jobHandles rather than
        /// returned.
        /// </summary>
        public void DisableIntersectingSelection(HistoryIds ids, Client client, Selection selection, uint disabledId, NativeList<JobHandle> jobHandles)
        {
            BDebug.AssertHard(!ids.IsCommitted);
            
            for (int i = 0; i < _perClientZoneAssetData.Length; i++)
            {
                ClientZoneData clientData = _perClientZoneAssetData[i];
                if (clientData != null)
                {
                    // The acting client passes false, true and others pass true, false, matching
                    // the flag order used by the delete paths.
                    if (i == client.Id)
                    {
                        // if you don't own any assets in this zone then skip it
                        if (clientData.Placeables.ActiveLength != 0 || clientData.UndoneDeletedTransforms.ActiveLength != 0)
                        {
                            clientData.DisableIntersectingSelection(selection, false, true, disabledId, jobHandles);
                        }
                    }
                    else if (clientData.Placeables.ActiveLength > 0 || clientData.UndoneDeletedTransforms.ActiveLength > 0)
                    {
                        clientData.DisableIntersectingSelection(selection, true, false, disabledId, jobHandles);
                    }
                }
            }

            // The inactive set is only touched when it has active placeables.
            if (InactiveSet.Placeables.ActiveLength > 0)
            {
                var handle =  InactiveSet.DisableIntersectingSelection(selection, disabledId);
                jobHandles.Add(handle);
            }

            {
                // Uncommitted sets are disabled too, starting from no dependency.
                var selection1 = selection;
                var disabledId1 = disabledId;
                var handle = DisableUncommittedIntersectingSelection(selection1, disabledId1, default);
                jobHandles.Add(handle);
            }
            
            SetPresentationDirty();
        }

        /// <summary>
        /// Like DisableIntersectingSelection but selects by history point. It leaves uncommitted
        /// sets alone.
        /// </summary>
        public void DisableInTime(HistoryIds ids, Client client, HistoryIds pointInTime, uint disabledId, NativeList<JobHandle> jobHandles)
        {
            BDebug.AssertHard(!ids.IsCommitted);
            
            for (int i = 0; i < _perClientZoneAssetData.Length; i++)
            {
                ClientZoneData clientData = _perClientZoneAssetData[i];
                if (clientData != null)
                {
                    if (i == client.Id)
                    {
                        // if you don't own any assets in this zone then skip it
                        if (clientData.Placeables.ActiveLength != 0 || clientData.UndoneDeletedTransforms.ActiveLength != 0)
                        {
                            clientData.DisableInTime(pointInTime, false, true, disabledId, jobHandles);
                        }
                    }
                    else if (clientData.Placeables.ActiveLength > 0 || clientData.UndoneDeletedTransforms.ActiveLength > 0)
                    {
                        clientData.DisableInTime(pointInTime, true, false, disabledId, jobHandles);
                    }
                }
            }

            if (InactiveSet.Placeables.ActiveLength > 0)
            {
                var handle = InactiveSet.DisableInTime(pointInTime, disabledId);
                jobHandles.Add(handle);
            }

            SetPresentationDirty();
        }

        /// <summary>
        /// Disables assets by history point through the ById variants in every client set, the
        /// inactive set and each uncommitted set.
        /// </summary>
        public void DisableById(HistoryIds ids, Client client, HistoryIds pointInTime, uint disabledId, NativeList<JobHandle> jobHandles)
        {
            BDebug.AssertHard(!ids.IsCommitted);
            
            for (int i = 0; i < _perClientZoneAssetData.Length; i++)
            {
                ClientZoneData clientData = _perClientZoneAssetData[i];
                if (clientData != null)
                {
                    if (i == client.Id)
                    {
                        // if you don't own any assets in this zone then skip it
                        if (clientData.Placeables.ActiveLength != 0 || clientData.UndoneDeletedTransforms.ActiveLength != 0)
                        {
                            clientData.DisableInTimeById(pointInTime, false, true, disabledId, jobHandles);
                        }
                    }
                    else if (clientData.Placeables.ActiveLength > 0 || clientData.UndoneDeletedTransforms.ActiveLength > 0)
                    {
                        clientData.DisableInTimeById(pointInTime, true, false, disabledId, jobHandles);
                    }
                }
            }

            if (InactiveSet.Placeables.ActiveLength > 0)
            {
                var handle = InactiveSet.DisableInTimeById(pointInTime, disabledId);
                jobHandles.Add(handle);
            }

            // Each uncommitted set contributes one handle to jobHandles.
            DisableUncommittedById(pointInTime, disabledId, jobHandles);
            
            SetPresentationDirty();
        }

        /// <summary>
        /// Mirror of DisableById: it re-enables assets tagged with disabledId at pointInTime across
        /// all three groups.
        /// </summary>
        public void EnableInTimeById(HistoryIds ids, Client client, HistoryIds pointInTime, uint disabledId, NativeList<JobHandle> jobHandles) {
            BDebug.AssertHard(!ids.IsCommitted);
            
            for (int i = 0; i < _perClientZoneAssetData.Length; i++)
            {
                ClientZoneData clientData = _perClientZoneAssetData[i];
                if (clientData != null)
                {
                    if (i == client.Id)
                    {
                        // if you don't own any assets in this zone then skip it
                        if (clientData.Placeables.ActiveLength != 0 || clientData.UndoneDeletedTransforms.ActiveLength != 0)
                        {
                            clientData.EnableInTimeById(pointInTime, false, true, disabledId, jobHandles);
                        }
                    }
                    else if (clientData.Placeables.ActiveLength > 0 || clientData.UndoneDeletedTransforms.ActiveLength > 0)
                    {
                        clientData.EnableInTimeById(pointInTime, true, false, disabledId, jobHandles);
                    }
                }
            }

            if (InactiveSet.Placeables.ActiveLength > 0)
            {
                var handle = InactiveSet.EnableInTimeById(pointInTime, disabledId);
                jobHandles.Add(handle);
            }

            EnableUncommittedInTimeById(pointInTime, disabledId, jobHandles);
            
            SetPresentationDirty();
        }

        /// <summary>
        /// Edits party 0's fog over the given local Y and Z ranges and waits for the job before
        /// returning. The call goes through Presentation, so it expects the zone to be presenting.
        /// The And overload below works the same way.
        /// </summary>
        public void ApplyFogRowsUsingOr(ushort rowMask, int localMinY, int localMaxY, int localMinZ, int localMaxZ) {
            GetPartyFowData(0).ApplyFogRowsUsingOr(rowMask, localMinY, localMaxY, localMinZ, localMaxZ, Presentation).Complete();
        }

        public void ApplyFogRowsUsingAnd(ushort rowMask, int localMinY, int localMaxY, int localMinZ, int localMaxZ) {
            GetPartyFowData(0).ApplyFogRowsUsingAnd(rowMask, localMinY, localMaxY, localMinZ, localMaxZ, Presentation).Complete();
        }

        /// <summary>
        /// Scheduled variant that returns the handle. The zone's shared counter is passed in so
        /// later calls to GetAndClearFogModifiedState can detect the change.
        /// </summary>
        public JobHandle ApplyFogRowsUsingAnd(NativeArray<ushort> updateMask, JobHandle dependsOn) {
            return GetPartyFowData(0).ApplyFogRowsUsingAnd(updateMask, _zoneFogUpdateCounter, Presentation, dependsOn);
        }

        /// <summary>
        /// Takes ownership of the given map and disposes the old one's entries first. The map must
        /// not be swapped while a presentation may still use it.
        /// </summary>
        internal void ReplaceFowData(SubkeyScanMap<int, PartyFowData> fowData) {
            BDebug.AssertHard(!IsPresenting, "Zone cannot be presenting at the point of replacing the fow data");
            FreeFowData();
            _fowData = fowData;
        }

        /// <summary>
        /// Edge detector over the shared counter. If the last seen value is 3 and the counter reads
        /// 5, it returns true and stores 5; an immediate second call then returns false.
        /// </summary>
        public bool GetAndClearFogModifiedState() {
            int fogUpdateCounter = _zoneFogUpdateCounter.Value;
            bool isModified = _lastRegisteredFogUpdateCounter != fogUpdateCounter;
            _lastRegisteredFogUpdateCounter = fogUpdateCounter;
            return isModified;
        }
        /// <summary>
        /// Disposes each party's data, then drops the map so GetPartyFowData will allocate a fresh
        /// one.
        /// </summary>
        private void FreeFowData() {
            if (_fowData != null) {
                var buffer = _fowData.GetBuffer(out var length);
                for (int i = 0; i < length; i++) {
                    buffer[i].Item2.Dispose();
                }
                _fowData = null;
            }
        }
        
        /// <summary>
        /// Ids only; the block data itself is fetched from the board by PackSelectGmBlocks when
        /// saving or syncing.
        /// </summary>
        public void RegisterGmBlock(NGuid id)
        {
            _gmBlockIds.Add(id);
        }

        public void UnregisterGmBlock(NGuid id)
        {
            _gmBlockIds.Remove(id);
        }

        /// <summary>
        /// True when the inactive set has layouts or any client set has active or undone-deleted
        /// layouts. Uncommitted sets are not counted.
        /// </summary>
        private bool HasAnyLayouts()
        {
            if (InactiveSet.Layouts.Length != 0)
            {
                return true;
            }

            int length = _perClientZoneAssetData.Length;
            for (int i = 0; i < length; i++)
            {
                ClientZoneData data = _perClientZoneAssetData[i];
                if (data != null)
                {
                    if (data.ActiveLayouts.Length != 0 || data.UndoneDeletedLayouts.Length != 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Snapshot of one zone prepared for saving. Its lists are filled by jobs, so JobHandle
        /// must complete before they are read. Dispose releases the native lists and the cloned fog
        /// data.
        /// </summary>
        public readonly struct CollatedZoneData : IDisposable
        {
            /// <summary>
            /// False only for default instances, which CollectDataForSector returns for zones with
            /// nothing to save.
            /// </summary>
            public readonly bool IsCreated;
            public readonly bool FullPersist;
            
            public readonly short3 Coord;
            /// <summary>
            /// Next id taken from the zone's generator, restored as the generator seed on load.
            /// </summary>
            public readonly long LastLayoutId;
            
            public readonly NativeList<SerializedPlaceable> Placeables;
            public readonly NativeList<SerializedPlaceableLayout> Layouts;
            public readonly NativeList<PrivateState.Serialized> ScriptState;
            public readonly NativeSharedIntArray ScriptIdHeads;
            
            public readonly NativeArray<HideVolume> HideVolumes;

            public readonly GmDataAsset GmBlocks;
            
            public readonly ulong GlobalHistoryId;

            public readonly JobHandle JobHandle;

            /// <summary>
            /// Cloned per-party fog data paired with party ids. It is null when the zone had no fog
            /// map.
            /// </summary>
            public readonly (int, PartyFowData)[] FowData;
            
            public CollatedZoneData(
                    bool fullPersist, short3 coord, long lastLayoutId, 
                    NativeList<SerializedPlaceable> placeables, NativeList<SerializedPlaceableLayout> layouts, 
                    NativeList<PrivateState.Serialized> scriptState, NativeSharedIntArray scriptIdHeads,
                    NativeArray<HideVolume> hideVolumes, GmDataAsset gmBlocks,
                    (int, PartyFowData)[] fowData, ulong globalHistoryId, JobHandle jobHandle)
            {
                FullPersist = fullPersist;
                IsCreated = true;
                Coord = coord;
                LastLayoutId = lastLayoutId;
                Placeables = placeables;
                Layouts = layouts;
                ScriptState = scriptState;
                ScriptIdHeads = scriptIdHeads;
                HideVolumes = hideVolumes;
                GmBlocks = gmBlocks;
                FowData = fowData;
                GlobalHistoryId = globalHistoryId;
                JobHandle = jobHandle;
            }

            /// <summary>
            /// Disposes each FowData clone individually because the array itself is managed.
            /// </summary>
            public void Dispose()
            {
                Placeables.Dispose();
                Layouts.Dispose();
                ScriptState.Dispose();
                ScriptIdHeads.Dispose();
                HideVolumes.Dispose();
                if (FowData != null) {
                    int length = FowData.Length;
                    for (int i = 0; i < length; i++) {
                        FowData[i].Item2.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Builds a save snapshot, or returns default when the zone has no state machine manager,
        /// no GM blocks, no hide volumes and no layouts. With fullPersist, layouts are merged by
        /// asset id and placeables are written grouped under their merged layout, with script state
        /// when a manager exists. Without it, the placeable, layout and script lists stay empty.
        /// </summary>
        public CollatedZoneData CollectDataForSector(JobHandle dependsOn, bool fullPersist)
        {
            // Nothing worth saving means nothing is allocated, and IsCreated stays false.
            if (_stateMachineManagerOrNull == null && _gmBlockIds.IsEmpty && _localHideVolumes.Length == 0 && !HasAnyLayouts())
            {
                return default;
            }

            // Script state is only taken for full saves of zones that own a manager.
            bool needState = fullPersist && _stateMachineManagerOrNull != null;
            NativeList<PrivateState> srcScriptState = default;
            NativeSharedIntArray scriptIdHeads = default;
            NativeHashMap<UniqueScriptId, int> scriptIndices = default;
            if (needState)
            {
                _stateMachineManagerOrNull.GetInternalState(out srcScriptState, out scriptIdHeads, out scriptIndices);
                // Copied so the snapshot owns its own heads array and can be disposed
                // independently of the manager.
                scriptIdHeads = new NativeSharedIntArray(scriptIdHeads, Allocator.Persistent); // make a copy
            }
            else
            {
                // An empty source list lets the same collect jobs run whether or not script state
                // exists.
                srcScriptState = new NativeList<PrivateState>(0, Allocator.TempJob);
                scriptIdHeads = StateMachineManager.CreateScriptIdHeadsArray(Allocator.Persistent);
            }

            // Starting capacities of 100 and 50 are only initial sizes; the lists grow as jobs add
            // to them.
            NativeList<SerializedPlaceableLayout> collatedLayouts = new NativeList<SerializedPlaceableLayout>(100, Allocator.Persistent);
            var collatedLayoutLookup = new NativeHashMap<NGuid, int>(50, Allocator.TempJob);
            NativeList<SerializedPlaceable> collatedPlaceables = new NativeList<SerializedPlaceable>(100, Allocator.Persistent);
            NativeList<PrivateState.Serialized> collatedScriptState = new NativeList<PrivateState.Serialized>(srcScriptState.Length, Allocator.Persistent);
            var dstIndex = new NativeList<int>(0, Allocator.TempJob);
            var jobHandle = dependsOn;

            // Three steps in order: merge layouts and build the asset-id to index lookup; compute
            // where each merged layout's placeables start; then copy placeables into those ranges.
            if (fullPersist)
            {
                jobHandle = CollateLayoutsForSector(collatedLayouts, collatedLayoutLookup, dependsOn);
                jobHandle = InitializeDstPlaceablesAndIndex.Create(collatedLayouts, collatedPlaceables, dstIndex).Schedule(jobHandle);
                jobHandle = CollectPlaceablesForSector(collatedPlaceables, dstIndex, collatedLayouts, collatedLayoutLookup, srcScriptState, collatedScriptState, jobHandle);
            }

            // Temporary containers are disposed once the job chain that reads them finishes.
            collatedLayoutLookup.Dispose(jobHandle);
            dstIndex.Dispose(jobHandle);
            if (!needState)
            {
                jobHandle = srcScriptState.Dispose(jobHandle);
            }

            var collatedGmBlocks = CollectGmBlocks();
            var collatedHideVolumes = new NativeArray<HideVolume>(_localHideVolumes, Allocator.Persistent);
            // Consumes an id from the generator, so the saved value is one the zone will not hand
            // out again.
            var lastLayoutId = _layoutIdGenerator.GenId();

            (int, PartyFowData)[] fowData = null;
            // Each party's fog is cloned so the snapshot stays valid if the zone's fog later
            // changes or is freed.
            if (_fowData != null) {
                var buffer = _fowData.GetBuffer(out var length);
                fowData = new (int, PartyFowData)[length];
                for (int i = 0; i < length; i++) {
                    var (user, data) = buffer[i];
                    fowData[i] = (user, data.Clone());
                }
            }
            
            // The board's most recent global history id is stamped on the snapshot.
            return new CollatedZoneData(fullPersist, Coord, lastLayoutId, collatedPlaceables, collatedLayouts, collatedScriptState, scriptIdHeads, collatedHideVolumes, collatedGmBlocks, fowData, _board.MostRecentGlobalId, jobHandle);
        }
        
        /// <summary>
        /// Merges the inactive set's layouts first, then each client set in slot order, all
        /// chained. This order decides the index each asset id gets in the merged list.
        /// </summary>
        private JobHandle CollateLayoutsForSector(NativeList<SerializedPlaceableLayout> dstLayouts, NativeHashMap<NGuid, int> collatedLayoutLookup, JobHandle dependsOn)
        {
            JobHandle jobHandle = InactiveSet.CollateLayoutsForSector(dstLayouts, collatedLayoutLookup, dependsOn);
            {
                var count = _perClientZoneAssetData.Length;
                for (int i = 0; i < count; i++)
                {
                    var cliData = _perClientZoneAssetData[i];
                    if (cliData != null)
                    {
                        jobHandle = cliData.CollateLayoutsForSector(dstLayouts, collatedLayoutLookup, jobHandle);
                    }
                }
            }

            return jobHandle;
        }

        /// <summary>
        /// Copies placeables from the inactive set and then each client set, chained in the same
        /// order as CollateLayoutsForSector. Each set appends after what the previous one wrote for
        /// the same merged layout.
        /// </summary>
        private JobHandle CollectPlaceablesForSector(NativeList<SerializedPlaceable> dstPlaceables, NativeList<int> dstPlaceableIndices, 
            NativeList<SerializedPlaceableLayout> dstLayouts, NativeHashMap<NGuid, int> collatedLayoutLookup, NativeList<PrivateState> srcScriptState, 
            NativeList<PrivateState.Serialized> dstScriptState, JobHandle dependsOn)
        {
            JobHandle jobHandle = InactiveSet.CollectPlaceablesForSector(
                Origin, dstPlaceables, dstPlaceableIndices, dstLayouts, collatedLayoutLookup, 
                srcScriptState, dstScriptState, dependsOn);
            {
                var count = _perClientZoneAssetData.Length;
                for (int i = 0; i < count; i++)
                {
                    var cliData = _perClientZoneAssetData[i];
                    if (cliData != null)
                    {
                        jobHandle = cliData.CollectPlaceablesForSector(
                            Origin, dstPlaceables, dstPlaceableIndices, dstLayouts, collatedLayoutLookup, 
                            srcScriptState, dstScriptState, jobHandle);
                    }
                }
            }

            return jobHandle;
        }

        /// <summary>
        /// Writes coord, then last layout id, then GM blocks. DeserializeZonePrefix reads them in
        /// this order.
        /// </summary>
        public static void SerializeZonePrefix(Writer writer, CollatedZoneData zoneData)
        {
            writer.Write(zoneData.Coord);
            writer.Write(zoneData.LastLayoutId);
            zoneData.GmBlocks.Serialize(writer);
        }

        /// <summary>
        /// Reads the prefix and picks the zone it applies to. A coord outside the base board yields
        /// a null zone, while the GM blocks are still read so the reader stays aligned.
        /// Non-additive loads always build a new zone; additive loads reuse an existing zone or
        /// build one.
        /// </summary>
        public static (Zone, GmDataAsset) DeserializeZonePrefix(Board board, DictionaryList<ulong, Zone> boardZones,
            Reader reader, Board.DeserializeApproach approach)
        {
            reader.Read(out short3 coord);
            reader.Read(out long lastLayoutId);
            // Out-of-bounds zones are skipped, but the rest of the prefix is still consumed.
            bool inBounds = BoardMath.BaseBoardZoneInBounds(coord);
            Zone zone = null;
            if (inBounds)
            {
                // Non-additive loads create the zone without data, leaving InactiveSet to
                // DeserializeBodyForPersistence.
                if (approach != Board.DeserializeApproach.ApplyAdditively)
                {
                    // The initializer sets the generator to continue from the saved last layout
                    // id.
                    zone = new Zone(board, coord, null, 0L, false, null)
                    {
                        _layoutIdGenerator = new NativeIdGeneratorInt64(lastLayoutId, Allocator.Persistent)
                    };
                    board.GetSector(zone.SubBoardSectorId, SIDE_LENGTH_I).RegisterZone(zone);
                    boardZones.Add(zone.Code, zone);
                }
                else if (!board.TryGetZone(coord, out zone))
                {
                    // An additive load creates the zone with initialized data, since no body load
                    // will replace its inactive set.
                    zone = new Zone(board, coord, null, 0L, true, null)
                    {
                        _layoutIdGenerator = new NativeIdGeneratorInt64(lastLayoutId, Allocator.Persistent)
                    };
                    board.GetSector(zone.SubBoardSectorId, SIDE_LENGTH_I).RegisterZone(zone);
                    boardZones.Add(zone.Code, zone);
                }
            }

            // Read regardless of whether a zone was produced.
            GmDataAsset.DeserializeAndAdvance(reader, out GmDataAsset gmBlocks);
            return (zone, gmBlocks);
        }

        /// <summary>
        /// Reads placeables, layouts, script state and hide volumes into zone. It returns the
        /// handle for the job building the inactive set and whether hide volumes were dropped
        /// because they appear in deletedHideVolumes. Additive loads keep the existing inactive set
        /// and script manager and only take hide volumes.
        /// </summary>
        public static (JobHandle, Board.ChangeKind) DeserializeBodyForPersistence(Zone zone, NativeHashSet<NGuid> deletedHideVolumes,
            Reader reader, JobHandle dependsOn, Board.DeserializeApproach approach)
        {
            var changeKind = Board.ChangeKind.Invalid;
            reader.ReadCollection(out NativeList<SerializedPlaceable> placeables);
            reader.ReadCollection(out NativeList<SerializedPlaceableLayout> layouts);
            reader.ReadCollection(out NativeList<PrivateState.Serialized> scriptState);
            NativeSharedIntArray scriptIdHeads = default;
            // The heads array is present in the stream only when script state is non-empty.
            if (scriptState.Length != 0)
            {
                NativeSharedIntArray.DeserializeAndAdvance(reader, out scriptIdHeads, Allocator.Persistent);
            }

            // Read straight into the zone's list, replacing its contents.
            reader.ReadCollectionInto(zone._localHideVolumes);
            var hideVolumes = zone._localHideVolumes;
            // Walks backwards so swap-back removal only moves elements that were already checked.
            for (int i = hideVolumes.Length - 1; i >= 0; i--)
            {
                if (HideVolume.HideVolumeLooksWrong(in hideVolumes.ElementReadOnlyRef(i)))
                {
                    hideVolumes.RemoveAtSwapBack(i);
                }
            }

            // This approach drops all hide volumes, so the additive file's volumes are not
            // doubled.
            if (approach == Board.DeserializeApproach.ExcludeThingsThatWillBeInAnAdditiveFile)
            {
                zone._localHideVolumes.Clear();
            }
            else
            {
                // Backward walk again; each volume found in the deleted set marks the change as
                // Additive.
                for (int i = zone._localHideVolumes.Length - 1; i >= 0; i--)
                {
                    if (deletedHideVolumes.Contains(zone._localHideVolumes[i].Id))
                    {
                        zone._localHideVolumes.RemoveAtSwapBack(i);
                        changeKind = Board.ChangeKind.Additive;
                    }
                }
            }

            // Only the load states are used below, when rebuilding script state.
            NativeList<PlaceableLocalAssetData> localAssetData = default;
            NativeHashMap<NGuid, PlaceableLoadState> loadStates = default;
            NativeList<PlaceableAssetCollider> colliders = default;
            PlaceableManager.GetInternalPlaceableData(out localAssetData, out loadStates, out colliders);

            NativeList<PrivateState> privateStates = default;
            NativeHashMap<UniqueScriptId, int> scriptIndices = default;
            bool disposeScriptData;
            // Picks the script data passed to the inactive set. Additive loads use none. Saved
            // script state rebuilds the manager from it. If any saved asset now has a script in
            // the asset database, an empty manager is created. Otherwise empty temporary
            // containers are made and disposed afterwards.
            if (approach == Board.DeserializeApproach.ApplyAdditively)
            {
                privateStates = default;
                scriptIdHeads = default;
                scriptIndices = default;
                disposeScriptData = false;
            }
            else if (scriptState.Length != 0)
            {
                BDebug.AssertHard(scriptIdHeads.IsCreated, "scriptIdHeads not created");
                // Views each serialized placeable's script index field in place, using its byte
                // offset, so the manager can link placeables to their saved script state.
                var scriptIndexSlice = NativeRefSlice<int>.Create<SerializedPlaceable>(placeables.AsArray(), SerializedPlaceable.ScriptIndexByteOffset);
                zone._stateMachineManagerOrNull = StateMachineManager.CreateFromPersisted(zone.Coord, layouts, scriptIndexSlice,
                    scriptState, scriptIdHeads, AssetDb.Placeables, loadStates);
                zone._stateMachineManagerOrNull.GetInternalState(out privateStates, out scriptIdHeads, out scriptIndices);
                disposeScriptData = false;
            }
            else if (HaveAnyAssetsGainedScriptsSinceLastLoad(in layouts))
            {
                // A fresh manager gives newly scripted assets somewhere to store state even though
                // nothing was saved.
                zone._stateMachineManagerOrNull = new StateMachineManager(zone.Coord);
                zone._stateMachineManagerOrNull.GetInternalState(out privateStates, out scriptIdHeads, out scriptIndices);
                disposeScriptData = false;
            }
            else
            {
                // TempJob containers are enough because they are disposed right after the build
                // job completes.
                privateStates = new NativeList<PrivateState>(0, Allocator.TempJob);
                scriptIdHeads = StateMachineManager.CreateScriptIdHeadsArray(Allocator.TempJob);
                scriptIndices = new NativeHashMap<UniqueScriptId, int>(0, Allocator.TempJob);
                disposeScriptData = true;
            }

            // The serialized script state has already been consumed into the manager by this
            // point, so it can be freed synchronously.
            scriptState.Dispose();
            var jobHandle = dependsOn;
            // The inactive set is replaced only for non-additive loads.
            if (approach != Board.DeserializeApproach.ApplyAdditively)
            {
                jobHandle = InactiveZoneData.CreateFromPersisted(placeables, layouts, zone.Coord, zone.Origin,
                    privateStates, scriptIdHeads, scriptIndices, loadStates, jobHandle, out zone.InactiveSet);
            }

            // The raw lists are freed after the job that reads them.
            layouts.Dispose(jobHandle);
            placeables.Dispose(jobHandle);
            if (disposeScriptData)
            {
                jobHandle = privateStates.Dispose(jobHandle);
                jobHandle = scriptIdHeads.Dispose(jobHandle);
                jobHandle = scriptIndices.Dispose(jobHandle);
            }

            return (jobHandle, changeKind);
        }

        /// <summary>
        /// True when any saved layout's asset now has a script in the asset database. Assets
        /// missing from the database are ignored.
        /// </summary>
        private static bool HaveAnyAssetsGainedScriptsSinceLastLoad(in NativeList<SerializedPlaceableLayout> layouts)
        {
            var assetDbPlaceables = AssetDb.Placeables;
            var count = layouts.Length;
            for (int i = 0; i < count; i++)
            {
                ref readonly var layout = ref layouts.ElementReadOnlyRef(i);
                if (assetDbPlaceables.TryGetValue(layout.PlaceableId.Value, out var view) && view.Value.HasScript)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sync format in order: coord, next layout id, inactive set, count and contents of
        /// non-null client sets, a no-manager flag and the manager, hide volumes, GM blocks, then a
        /// fog count with each party's data followed by its id. DeserializeForSync reads the same
        /// order.
        /// </summary>
        public void SerializeForSync(Writer writer)
        {
            writer.Write(Coord);
            // Consumes one id; the receiver seeds its generator with it.
            writer.Write(_layoutIdGenerator.GenId());
            InactiveSet.SerializeForSync(writer);
            // Only non-null slots are written; each set carries its own client so the reader can
            // put it back in the right slot.
            writer.Write((byte)_perClientZoneAssetData.CountNonNull());
            int length = _perClientZoneAssetData.Length;
            for (int i = 0; i < length; i++)
            {
                if (_perClientZoneAssetData[i] != null)
                {
                    _perClientZoneAssetData[i].SerializeForSync(writer);
                }
            }

            // Written as "no manager", so true means nothing follows for scripts.
            writer.Write(_stateMachineManagerOrNull == null);
            _stateMachineManagerOrNull?.SerializeForSync(writer);
            writer.WriteCollection(_localHideVolumes);
            _board.PackSelectGmBlocks(_gmBlockIds).Serialize(writer);

            // A zone without a fog map writes a count of zero and stops.
            if (_fowData == null)
            {
                writer.Write((byte)0);
                return;
            }

            // The count is reserved first and filled in afterwards, because parties whose
            // SerializeV0 returns false are left out.
            var fowCountSpace = writer.ReserveSpaceForUnmanaged<byte>();
            var buffer = _fowData.GetBuffer(out var fowLength);
            byte fowCount = 0;
            for (int i = 0; i < fowLength; i++)
            {
                // Data is written before the party id, matching the read order in
                // DeserializeForSync.
                var (partyId, data) = buffer[i];
                if (data.SerializeV0(writer))
                {
                    writer.Write(partyId);
                    fowCount++;
                }
            }
            fowCountSpace.SetValue(fowCount);
        }

        /// <summary>
        /// Builds and registers a new zone from a sync stream, filling its inactive set, client
        /// sets, script manager, hide volumes, GM blocks and fog. The hide-volume push handle is
        /// appended to jobHandles.
        /// </summary>
        public static void DeserializeForSync(NativeList<JobHandle> jobHandles, Board board, DictionaryList<ulong, Zone> boardZones, Reader reader)
        {
            reader.Read(out short3 coord);
            reader.Read(out long lastLayoutId);
            // Created without data; the generator is seeded from the stream and the inactive set
            // is read next.
            var zone = new Zone(board, coord, null, 0L, false, null)
            {
                _layoutIdGenerator = new NativeIdGeneratorInt64(lastLayoutId, Allocator.Persistent)
            };
            board.GetSector(zone.SubBoardSectorId, SIDE_LENGTH_I).RegisterZone(zone);
            boardZones.Add(zone.Code, zone);
            InactiveZoneData.DeserializeForSync(reader, out zone.InactiveSet);

            reader.Read(out byte clientCount);
            for (int i = 0; i < clientCount; i++)
            {
                ClientZoneData.DeserializeForSync(reader, out var clientData);
                // Slot index comes from the deserialized set's own client id, not from the loop
                // counter.
                zone._perClientZoneAssetData[clientData.Client.Id] = clientData;
            }

            // The flag means "no manager", so a manager is read only when it is false.
            reader.Read(out bool noStateMachineManager);
            if (!noStateMachineManager)
            {
                NativeList<PlaceableLocalAssetData> localAssetData = default;
                NativeHashMap<NGuid, PlaceableLoadState> loadStates = default;
                NativeList<PlaceableAssetCollider> colliders = default;
                PlaceableManager.GetInternalPlaceableData(out localAssetData, out loadStates, out colliders);
                StateMachineManager.DeserializeForSync(coord, reader, AssetDb.Placeables, loadStates, ref zone._stateMachineManagerOrNull);
            }

            // Volumes are read into the zone and then pushed to the board forcibly dirty but not
            // marked as modified.
            reader.ReadCollectionInto(zone._localHideVolumes);
            var hideVolumesHandle = PushHideVolumesToBoard(zone, true, false).Item1;
            jobHandles.Add(hideVolumesHandle);

            // GM blocks are registered on the board and not kept on the zone object here.
            GmDataAsset.DeserializeAndAdvance(reader, out GmDataAsset gmBlocks);
            gmBlocks.RegisterGmBlocksWithBoard(board, false);

            // A zero count leaves the zone's fog map null.
            reader.Read(out byte fowCount);
            if (fowCount != 0)
            {
                var fowData = new SubkeyScanMap<int, PartyFowData>(64);
                for (int i = 0; i < fowCount; i++)
                {
                    PartyFowData.DeserializeV0(reader, out var data);
                    reader.Read(out int partyId);
                    fowData.Add(partyId, data);
                }
                zone._fowData = fowData;
            }
        }

        /// <summary>
        /// Selects this zone's registered GM block ids from the board's data.
        /// </summary>
        private GmDataAsset CollectGmBlocks()
        {
            return _board.PackSelectGmBlocks(_gmBlockIds);
        }

        /// <summary>
        /// Hands this zone's local volumes to the board, which returns a job handle and a flag.
        /// </summary>
        public static (JobHandle, bool) PushHideVolumesToBoard(Zone zone, bool forceDirty, bool markModified)
        {
            return zone._board.AddAndPresentHideVolumes(zone._localHideVolumes, forceDirty, markModified);
        }

        /// <summary>
        /// Registers under temp id -1, which UnregisterUncommitted(AddedAssets) later removes.
        /// </summary>
        public void RegisterUncommitted(ITransitoryAssets uncommitted)
        {
            RegisterUncommitted(-1L, uncommitted);
        }

        /// <summary>
        /// Registering the same set object again adds another temp id to its existing entry instead
        /// of a new entry, so the set is listed once however many ids refer to it.
        /// </summary>
        public void RegisterUncommitted(long tempId, ITransitoryAssets uncommitted)
        {
            SetPresentationDirty();
            // Matched by reference, so two equal but distinct sets get separate entries.
            for (int i = _uncommitted.Count - 1; i >= 0; i--)
            {
                if (ReferenceEquals(_uncommitted[i].Item1, uncommitted))
                {
                    _uncommitted[i].Item2.Add(tempId);
                    return;
                }
            }

            _uncommitted.Add((uncommitted, new List<long> { tempId }));
        }

        /// <summary>
        /// Removes one -1 registration for the set. The entry is dropped once it has no ids left,
        /// and nothing changes when the set has no -1 id or is not registered.
        /// </summary>
        public void UnregisterUncommitted(AddedAssets uncommitted)
        {
            int count = _uncommitted.Count;
            for (int i = 0; i < count; i++)
            {
                if (ReferenceEquals(_uncommitted[i].Item1, uncommitted))
                {
                    if (_uncommitted[i].Item2.Remove(-1L))
                    {
                        if (_uncommitted[i].Item2.Count == 0)
                        {
                            _uncommitted.RemoveAtSwapBack(i);
                        }
                        SetPresentationDirty();
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Removes every occurrence of tempId from every entry, dropping entries that become empty.
        /// </summary>
        public void UnregisterUncommitted(long tempId)
        {
            int i = 0;
            while (i < _uncommitted.Count)
            {
                // Dirties the presentation only when an id was actually removed.
                if (_uncommitted[i].Item2.RemoveAllSwapBack(tempId) != 0)
                {
                    SetPresentationDirty();
                    if (_uncommitted[i].Item2.Count == 0)
                    {
                        _uncommitted.RemoveAtSwapBack(i);
                        // Swap-back moved another entry into slot i, so i is not advanced and that
                        // entry is checked next.
                        continue;
                    }
                }
                i++;
            }
        }

        /// <summary>
        /// Returns the first uncommitted layout with the id, searching sets in registration order.
        /// </summary>
        public bool TryGetUncommittedLayout(uint layoutId, out PlaceableLayout layout)
        {
            int count = _uncommitted.Count;
            for (int i = 0; i < count; i++)
            {
                if (_uncommitted[i].Item1.TryGetLayout(layoutId, out layout))
                {
                    return true;
                }
            }

            layout = default;
            return false;
        }

        /// <summary>
        /// Enables all of the set's placeables with a drop-in animation, then applies this zone's
        /// hide volumes to them, chained in that order. It returns default when there is no board
        /// presenter.
        /// </summary>
        public JobHandle DropInUncommittedAndEnable(AddedAssets uncommitted, float time)
        {
            if (_boardPresentation != null)
            {
                _boardPresentation.ShaderStateManager.GetIdInternals(out var arrayOfShaderState, out _, out _);
                var enableHandle = ClientZoneJobs.EnableAllWithDropInJob.Create(
                    uncommitted.UncommittedTransforms, uncommitted.UncommittedLayouts, arrayOfShaderState, time).Schedule(default(JobHandle));
                return ClientZoneJobs.ApplyHideVolumesJobForUnpresented.Create(
                    uncommitted.UncommittedTransforms, _localHideVolumes, time, true, arrayOfShaderState).Schedule(enableHandle);
            }

            return default;
        }

        /// <summary>
        /// Schedules a disable of layoutId in every uncommitted set that is an AddedAssets, in
        /// parallel from dependsOn. Other set types are skipped.
        /// </summary>
        private JobHandle DisableUncommittedLayout(HistoryIds ids, uint layoutId, JobHandle dependsOn)
        {
            JobHandle result = default;
            int count = _uncommitted.Count;
            for (int i = 0; i < count; i++)
            {
                if (_uncommitted[i].Item1 is AddedAssets added)
                {
                    var layouts = added.UncommittedLayouts;
                    var handle = ClientZoneJobs.DisableLayoutJob.Create(layouts, layoutId, ids.LocalHistoryId).Schedule(dependsOn);
                    result = JobHandle.CombineDependencies(result, handle);
                }
            }

            return result;
        }

        /// <summary>
        /// Every uncommitted set disables its assets inside the selection, in parallel, combined
        /// into one handle.
        /// </summary>
        private JobHandle DisableUncommittedIntersectingSelection(Selection selection, uint disabledId, JobHandle dependsOn)
        {
            int count = _uncommitted.Count;
            JobHandle result = default;
            for (int i = 0; i < count; i++)
            {
                result = JobHandle.CombineDependencies(_uncommitted[i].Item1.DisableIntersectingSelection(selection, disabledId, dependsOn), result);
            }

            return result;
        }

        /// <summary>
        /// Appends one handle per uncommitted set to jobHandles rather than combining them.
        /// </summary>
        private void DisableUncommittedById(HistoryIds pointInTime, uint disabledId, NativeList<JobHandle> jobHandles)
        {
            int count = _uncommitted.Count;
            for (int i = 0; i < count; i++)
            {
                var assets = _uncommitted[i].Item1;
                var handle = assets.DisableById(pointInTime, disabledId);
                jobHandles.Add(handle);
            }
        }

        private void EnableUncommittedInTimeById(HistoryIds pointInTime, uint disabledId, NativeList<JobHandle> jobHandles)
        {
            int count = _uncommitted.Count;
            for (int i = 0; i < count; i++)
            {
                var assets = _uncommitted[i].Item1;
                var handle = assets.EnableInTimeById(pointInTime, disabledId);
                jobHandles.Add(handle);
            }
        }
        
        /// <summary>
        /// Sizes the destination placeable list and records where each merged layout's placeables
        /// begin, so later copy jobs can fill ranges in any order.
        /// </summary>
        private struct InitializeDstPlaceablesAndIndex : IJob
        {
            private NativeList<SerializedPlaceableLayout> _collatedLayouts;
            private NativeList<SerializedPlaceable> _dstPlaceables;
            private NativeList<int> _dstPlaceableIndices;

            public static InitializeDstPlaceablesAndIndex Create(NativeList<SerializedPlaceableLayout> collatedLayouts,
                NativeList<SerializedPlaceable> dstPlaceables, NativeList<int> dstPlaceableIndices)
            {
                return new InitializeDstPlaceablesAndIndex
                {
                    _collatedLayouts = collatedLayouts,
                    _dstPlaceables = dstPlaceables,
                    _dstPlaceableIndices = dstPlaceableIndices,
                };
            }

            /// <summary>
            /// Prefix sums over AssetCount. Counts 3, 0, 5 give start indices 0, 3, 3 and a list of
            /// 8 zeroed placeables.
            /// </summary>
            public void Execute()
            {
                int numPlaceables = 0;
                for (int i = 0; i < _collatedLayouts.Length; i++)
                {
                    _dstPlaceableIndices.Add(numPlaceables);
                    numPlaceables += _collatedLayouts[i].AssetCount;
                }

                _dstPlaceables.Resize(numPlaceables, NativeArrayOptions.ClearMemory);
            }
        }

        /// <summary>
        /// Copies one source set's placeables into the merged destination. Placeables are converted
        /// to serialized form relative to the zone origin and written into their merged layout's
        /// range. Each merged layout's cursor moves forward so the next source set appends behind.
        /// </summary>
        [BurstCompile]
        public struct CollectPlaceablesForSectorJob : IJob
        {
            private float3 _zoneOrigin;
            [ReadOnly] private NativeGreedyList<Placeable> _srcPlaceables;
            [ReadOnly] private NativeList<PlaceableLayout> _srcLayouts;
            private NativeList<int> _dstPlaceableIndices;
            private NativeList<SerializedPlaceable> _dstPlaceables;
            private NativeList<SerializedPlaceableLayout> _dstLayouts;
            [ReadOnly] private NativeHashMap<NGuid, int> _collatedLayoutLookup;

            [ReadOnly] private NativeList<PrivateState> _srcScriptState;
            private NativeList<PrivateState.Serialized> _dstScriptState;

            /// <summary>
            /// The destination lists and lookup are shared by every set's job, so these jobs must
            /// be chained rather than run in parallel.
            /// </summary>
            public static CollectPlaceablesForSectorJob Create(
                float3 zoneOrigin, NativeGreedyList<Placeable> srcPlaceables, 
                NativeList<int> dstPlaceableIndices, NativeList<PlaceableLayout> srcLayouts,
                NativeList<SerializedPlaceable> dstPlaceables, NativeList<SerializedPlaceableLayout> dstLayouts, 
                NativeHashMap<NGuid, int> collatedLayoutLookup,
                NativeList<PrivateState> srcScriptState, NativeList<PrivateState.Serialized> dstScriptState)
            {
                return new CollectPlaceablesForSectorJob
                {
                    _zoneOrigin = zoneOrigin,
                    _srcPlaceables = srcPlaceables,
                    _dstPlaceableIndices = dstPlaceableIndices,
                    _srcLayouts = srcLayouts,
                    _dstPlaceables = dstPlaceables,
                    _dstLayouts = dstLayouts,
                    _collatedLayoutLookup = collatedLayoutLookup,
                    _srcScriptState = srcScriptState,
                    _dstScriptState = dstScriptState,
                };
            }

            /// <summary>
            /// Walks source layouts in order, keeping srcPlaceableIndex at each layout's first
            /// placeable in the flattened source list.
            /// </summary>
            public void Execute()
            {
                int srcPlaceableIndex = 0;
                {
                    var count = _srcLayouts.Length;
                    for (int i = 0; i < count; i++)
                    {
                        var lay = _srcLayouts[i];
                        var placeCount = lay.AssetCount;
                        if (placeCount != 0)
                        {
                            // Every non-empty source layout's asset id was added by the collate
                            // step, so the lookup is expected to hit.
                            var collatedLayoutIndex = _collatedLayoutLookup[lay.AssetId];
                            ref SerializedPlaceableLayout dstLay = ref _dstLayouts.ElementRef(collatedLayoutIndex);

                            // Current write cursor for this merged layout. It starts at the
                            // prefix-sum value and grows as sets contribute, so with a merged
                            // start of 0, an inactive set contributing 3 and a client contributing
                            // 2, they fill 0-2 and 3-4.
                            var dstPlaceableIndex = _dstPlaceableIndices[collatedLayoutIndex];
                            var endSrc = srcPlaceableIndex + placeCount;

                            // The merged layout's script flag decides whether each placeable
                            // records a script state slot; without it the index is -1.
                            if (dstLay.HasStateMachineScriptState)
                            {
                                switch (lay.Kind)
                                {
                                    case PlaceableKind.Unknown:
                                        for (int j = srcPlaceableIndex; j < endSrc; j++)
                                        {
                                            var place = _srcPlaceables.ElementReadOnlyRef(j);

                                            // The new script state index is the current length of
                                            // the destination list, and the matching state is
                                            // appended right after, keeping the two in step.
                                            SerializedPlaceable.FromUnknown(in _zoneOrigin, place, _dstScriptState.Length, out var dstPlaceable);
                                            _dstPlaceables[dstPlaceableIndex] = dstPlaceable;
                                            _dstScriptState.Add(_srcScriptState[place.ScriptIndex].ToSerialized());

                                            dstPlaceableIndex++;
                                        }
                                        break;
                                    case PlaceableKind.Tile:
                                        for (int j = srcPlaceableIndex; j < endSrc; j++)
                                        {
                                            var place = _srcPlaceables.ElementReadOnlyRef(j);
                                            
                                            SerializedPlaceable.FromTile(ref _zoneOrigin, place, _dstScriptState.Length, out var dstPlaceable);
                                            _dstPlaceables[dstPlaceableIndex] = dstPlaceable;
                                            _dstScriptState.Add(_srcScriptState[place.ScriptIndex].ToSerialized());

                                            dstPlaceableIndex++;
                                        }
                                        break;
                                    case PlaceableKind.Prop:
                                        for (int j = srcPlaceableIndex; j < endSrc; j++)
                                        {
                                            var place = _srcPlaceables.ElementReadOnlyRef(j);

                                            SerializedPlaceable.FromProp(ref _zoneOrigin, place, _dstScriptState.Length, out var dstPlaceable);
                                            _dstPlaceables[dstPlaceableIndex] = dstPlaceable;
                                            _dstScriptState.Add(_srcScriptState[place.ScriptIndex].ToSerialized());

                                            dstPlaceableIndex++;
                                        }
                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            else
                            {
                                // No script state: placeables are converted with script index -1
                                // and nothing is appended.
                                switch (lay.Kind)
                                {
                                    case PlaceableKind.Unknown:
                                        for (int j = srcPlaceableIndex; j < endSrc; j++)
                                        {
                                            SerializedPlaceable.FromUnknown(in _zoneOrigin, _srcPlaceables.ElementReadOnlyRef(j), -1, out var dstPlaceable);
                                            _dstPlaceables[dstPlaceableIndex] = dstPlaceable;

                                            dstPlaceableIndex++;
                                        }
                                        break;
                                    case PlaceableKind.Tile:
                                        for (int j = srcPlaceableIndex; j < endSrc; j++)
                                        {
                                            SerializedPlaceable.FromTile(ref _zoneOrigin, _srcPlaceables.ElementReadOnlyRef(j), -1, out var dstPlaceable);

                                            _dstPlaceables[dstPlaceableIndex] = dstPlaceable;

                                            dstPlaceableIndex++;
                                        }
                                        break;
                                    case PlaceableKind.Prop:
                                        for (int j = srcPlaceableIndex; j < endSrc; j++)
                                        {
                                            SerializedPlaceable.FromProp(ref _zoneOrigin, _srcPlaceables.ElementReadOnlyRef(j), -1, out var dstPlaceable);

                                            _dstPlaceables[dstPlaceableIndex] = dstPlaceable;

                                            dstPlaceableIndex++;
                                        }

                                        break;
                                    default:
                                        throw new ArgumentOutOfRangeException();
                                }
                            }
                            
                            // Stores the advanced cursor so the next source set writes after these
                            // placeables.
                            _dstPlaceableIndices[collatedLayoutIndex] = dstPlaceableIndex;

                            // Zero-count layouts are skipped entirely, so only counted layouts
                            // advance the source index.
                            srcPlaceableIndex += lay.AssetCount;
                        }
                    }
                }

                // Runs after each set's copy, compacting away merged layouts that have no assets.
                RemoveEmptyLayouts(_dstLayouts);
            }

            /// <summary>
            /// In-place compaction keeping order. [a(2), b(0), c(1)] becomes [a, c]; the read slot
            /// is always at or ahead of the write slot, so nothing unread is overwritten.
            /// </summary>
            private static void RemoveEmptyLayouts(NativeList<SerializedPlaceableLayout> layouts)
            {
                var wI = 0;
                int count = layouts.Length;
                for (int rI = 0; rI < count; rI++)
                {
                    // Copies unconditionally, then advances the write slot only for non-empty
                    // layouts, so empty entries get overwritten by the next kept one.
                    layouts[wI] = layouts[rI];
                    if (layouts[rI].AssetCount != 0)
                    {
                        wI++;
                    }
                }

                // Truncates to the kept count without clearing.
                layouts.ResizeUninitialized(wI);
            }
        }

        /// <summary>
        /// Merges one set's layouts by asset id into the destination list, summing counts for ids
        /// already seen and adding a new entry with its script flag for new ids. The lookup maps
        /// asset id to destination index for the placeable copy step.
        /// </summary>
        [BurstCompile]
        public struct CollateLayoutsForSectorJob : IJob
        {
            [ReadOnly] private NativeList<PlaceableLayout> _srcLayouts;
            private NativeList<SerializedPlaceableLayout> _dstLayouts;
            private NativeHashMap<NGuid, int> _collatedLayoutLookup;
            [ReadOnly] private NativeHashMap<NGuid, BlobView<PlaceableData>> _assetDbPlaceables;

            public static CollateLayoutsForSectorJob Create(
                NativeList<PlaceableLayout> srcLayouts, NativeList<SerializedPlaceableLayout> dstLayouts,
                NativeHashMap<NGuid, int> collatedLayoutLookup, NativeHashMap<NGuid, BlobView<PlaceableData>> assetDbPlaceables)
            {
                return new CollateLayoutsForSectorJob
                {
                    _srcLayouts = srcLayouts,
                    _dstLayouts = dstLayouts,
                    _collatedLayoutLookup = collatedLayoutLookup,
                    _assetDbPlaceables = assetDbPlaceables,
                };
            }

            public void Execute()
            {
                {
                    var count = _srcLayouts.Length;
                    for (int i = 0; i < count; i++)
                    {
                        var lay = _srcLayouts[i];
                        // Empty source layouts contribute nothing and never create a destination
                        // entry.
                        if (lay.AssetCount > 0)
                        {
                            // An existing entry just gains this layout's count. Two source layouts
                            // of the same asset with 3 and 4 assets give one merged entry of 7.
                            if (_collatedLayoutLookup.TryGetValue(lay.AssetId, out var t))
                            {
                                _dstLayouts.ElementRef(t).AssetCount += lay.AssetCount;
                            }
                            else
                            {
                                // Assets missing from the database are recorded as having no
                                // script.
                                var hasScript = _assetDbPlaceables.TryGetValue(lay.AssetId, out var view) && view.Value.HasScript;
                                // The lookup entry points at the index the new layout is about to
                                // occupy.
                                _collatedLayoutLookup[lay.AssetId] = _dstLayouts.Length;
                                _dstLayouts.Add(new SerializedPlaceableLayout(new ContentGuid(lay.AssetId), lay.AssetCount, hasScript));
                            }
                        }
                    }
                }
            }
        }
    }
}
