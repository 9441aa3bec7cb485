/*
 * Holds an editable world and keeps it in step between clients. It stores zones keyed by encoded
 * coordinate and grouped into sectors, per-client undo histories and clipboards, hide volumes and
 * GM blocks. Public edit methods change nothing directly: they push ops onto the local queue.
 * Update drains inbound ops, then applies and submits local ones, and each op reaches the matching
 * ApplyOp overload, which checks the area through the modification tracker, changes zones and
 * records a history element. Materialize is a separate per-frame step that schedules and completes
 * presentation, realtime and physics jobs. Sync serialization and deserialization walk header,
 * sectors, histories and clipboards in the same fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static BrSerialize;
using Bounce;
using Bounce.BlobAssets;
using Bounce.ManagedCollections;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Spaghet.Runtime;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using Unity.Physics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace DataModel
{
	public partial class Board : IDisposable, IOpReceiver, ISpaghetMessageHandler
	{
		/// <summary>
		/// Sizes ClientHistories and ClientClipboards, which are indexed directly by Client.Id, so
		/// client ids must stay below 16; ClientHistory throws on an id past the array.
		/// </summary>
		public const int MAX_PLAYER_COUNT = 16;
		public const int DEFAULT_ACTIVE_HISTORY_LENGTH = 50;
		/// <summary>
		/// 2 &lt;&lt; 10 is 2048 bytes: the largest data payload of one PasteDataPartOp and the
		/// starting capacity of the test sync buffer.
		/// </summary>
		private const int SLAB_CHUNK_BYTE_SIZE = 2 << 10;
		/// <summary>
		/// Written into every sync header; DeserializeBoardSyncHeaderAndAdvance accepts only this
		/// exact value and reports anything else as a newer or older version.
		/// </summary>
		public const int VERSION = 5;

		/// <summary>
		/// Passed to every ClientHistory created by this board and written into the sync header, so
		/// a board rebuilt by DeserializeForSync keeps the same length.
		/// </summary>
		private readonly int _activeHistoryLength;
		public const uint MAGIC_HEX = 0xd1ceface;

		/// <summary>
		/// Entries stay null until a client's first history op; ClientHistory creates them on
		/// demand and Dispose and the sync writer skip the nulls.
		/// </summary>
		private readonly ClientHistory[] ClientHistories   = new ClientHistory[MAX_PLAYER_COUNT];
		private readonly ClientClipboard[] ClientClipboards = new ClientClipboard[MAX_PLAYER_COUNT];
		public readonly LocalHistoryIds LocalHistoryIds     = new LocalHistoryIds();

		/// <summary>
		/// Highest committed global history id applied so far; TrackHistoryIds requires each new
		/// one to be strictly larger, and the value is also written into the sync header and
		/// stamped onto new selections.
		/// </summary>
		private ulong _mostRecentGlobalId = 0;

		public ulong MostRecentGlobalId => _mostRecentGlobalId;

		/// <summary>
		/// Same rule as the global id, but for uncommitted ops, which may only come from the local
		/// client.
		/// </summary>
		private uint _mostRecentLocalId = 0;
		/// <summary>
		/// Incremented by GM block, hide volume and script-message changes; the board never reads
		/// or resets it.
		/// </summary>
		public  int SyncworthyGameEventsCounter;

		private bool _initialized;

		public Exception LastException { get; private set; }

		public DumbLocalMessageQueue LocalOps    { get { return _localOps; } }
		public InboundMessageQueue   InboundOps  { get { return _inboundOps; } }
		public Client LocalClient                { get { return _localClient; } }
		public IBoardPresentation BoardPresentation { get; private set; }
		private readonly DumbLocalMessageQueue _localOps = new DumbLocalMessageQueue();
		private readonly InboundMessageQueue _inboundOps = new InboundMessageQueue();

		private readonly DictionaryList<ulong, Zone> _zones = new DictionaryList<ulong, Zone>();
		private readonly List<Sector> _sectors = new List<Sector>(64);
		private bool _disposed;
		private NativeHashMap<SubBoardSectorId, int> _sectorLookup;

		/// <summary>
		/// Clipboard text waiting to be pushed on the next Update; written and taken under
		/// _clipboardStringLock so MaybeSetClipboardString and MaybePushClipboardString can run on
		/// different threads.
		/// </summary>
		private string _toPushToClipboard;
		private readonly object _clipboardStringLock = new object();
		/// <summary>
		/// Highest id accepted by MaybeSetClipboardString; an older id that arrives later cannot
		/// overwrite newer text.
		/// </summary>
		private int _clipboardStringId;

		/// <summary>
		/// Stays Client.Null until SetLocalClient or the test factory sets it; while it is null,
		/// Update skips applying and sending local ops.
		/// </summary>
		private Client _localClient = Client.Null;
		
		private readonly ICreaturePresentation _creaturePresentation;
		private readonly IHideVolumePresentation _hideVolumePresentation;
		private readonly IGmBlockPresentation _gmBlockPresentation;
		private readonly ITimeProvider _timeProvider;
		public float Time => _timeProvider.Time;

		public Board(ICreaturePresentation creaturePresentation, IHideVolumePresentation hideVolumePresentation, IGmBlockPresentation gmBlockPresentation, ITimeProvider timeProvider, IBoardModificationTracker modificationTracker) : this(creaturePresentation, hideVolumePresentation, gmBlockPresentation, timeProvider, modificationTracker, DEFAULT_ACTIVE_HISTORY_LENGTH)
		{ }

		/// <summary>
		/// Allocates the persistent native containers for hide volumes and sector lookup, which
		/// only Dispose releases. A null time provider falls back to DefaultTimeProvider, and the
		/// hide volume containers start at capacity 50, reusing DEFAULT_ACTIVE_HISTORY_LENGTH.
		/// </summary>
		private Board(ICreaturePresentation creaturePresentation, IHideVolumePresentation hideVolumePresentation, IGmBlockPresentation gmBlockPresentation, ITimeProvider timeProvider, IBoardModificationTracker modificationTracker, int activeHistoryLength)
		{
			_activeHistoryLength    = activeHistoryLength;
			_creaturePresentation   = creaturePresentation;
			_hideVolumePresentation = hideVolumePresentation;
			_gmBlockPresentation    = gmBlockPresentation;
			_timeProvider           = timeProvider ?? new DefaultTimeProvider();
			ModificationTracker     = modificationTracker;
			_hideVolumes            = new NativeList<HideVolume>(DEFAULT_ACTIVE_HISTORY_LENGTH, Allocator.Persistent);
			_hideVolumesMap         = new NativeHashMap<NGuid, int>(DEFAULT_ACTIVE_HISTORY_LENGTH, Allocator.Persistent);
			_deletedHideVolumes     = new NativeHashSet<NGuid>(10, Allocator.Persistent);
			_sectorLookup           = new NativeHashMap<SubBoardSectorId, int>(64, Allocator.Persistent);
		}

		public static Board CreateTestBoard(Client client, TestBoardPresentation boardPresentation, int activeHistoryLength = DEFAULT_ACTIVE_HISTORY_LENGTH)
		{
			// Test boards have no creature, hide volume or GM block presentation and a dummy
			// modification tracker, so every ApplyOp reaches the tracker's dummy checks and the
			// presentation calls are skipped by their null checks.
			var board = new Board(null, null, null, null, new DummyBoardModificationTracker(), activeHistoryLength) {
				_localClient = client
			};

			// The local client is set by the initializer before Initialize, so the board is ready
			// to apply local ops at once.
			board.Initialize(boardPresentation);

			return board;
		}
		/// <summary>
		/// Scratch list reused by every Materialize to remember which zones ran BatchDynamicPass1,
		/// so pass 2 runs on exactly those zones.
		/// </summary>
		private readonly List<Zone> _tempZonesForRealtimeUpdates = new List<Zone>(64);

		/// <summary>
		/// Must run before Materialize or any presentation call. Zones that already exist, for
		/// example after DeserializeForSync or UpgradeFrom, get the presenter here; zones made
		/// later by GetZone receive BoardPresentation in their constructor.
		/// </summary>
		public void Initialize(IBoardPresentation boardPresentation)
		{
			BoardPresentation = boardPresentation;
			SetPresenterOnAllZones();
			_initialized = true;
		}

		public void Dispose()
		{
			// _zones.Values contents may be disposed by the public interface of this class.
			// Disposing _zones here, may result in 2 attempt to dispose a zone: One by us that
			// wasn't aware the other had been called already, and another that is trying to do
			// something with a zone that has already been disposed.
			// This is bad.
			//
			// Besides being bad, it wasn't just a theorteical problem, we actually hit an exception
			// where a dispose was called on an empty placeable buffer, which happened to occur
			// because the buffer had been returned to the NativeBuffer pool twice.  We found oriignally
			// found this by doing a Push operation in the editor, and then quiting the app, but before
			// the push could be commited to the historysample file, which triggered the double-call-
			// to-dispose issue.  We've therefore decided to protect against this double dispose with
			// the _disposed bool.
			if (_disposed) {
				return;
			}
			_disposed = true;

			// The zone list is captured before the queues are disposed; the queues themselves are
			// disposed first.
			var zones = _zones.List;
			var zoneCount = zones.Count;

			_localOps.Dispose();
			_inboundOps.Dispose();

			for (var i = 0; i < zoneCount; i++)
			{
				zones[i].Dispose();
			}

			for (var i = 0; i < ClientHistories.Length; i++)
			{
				ClientHistories[i]?.Dispose();
			}
			for (var i = 0; i < ClientClipboards.Length; i++)
			{
				ClientClipboards[i]?.Dispose();
			}
			// The presentations can be null on test boards, hence the null-conditional calls.
			_creaturePresentation?.ClearAll();
			_hideVolumePresentation?.ClearAll();
			_gmBlockPresentation?.ClearAll();

			if (_hideVolumes.IsCreated)
			{
				_hideVolumes.Dispose();
			}
			if (_hideVolumesMap.IsCreated)
			{
				_hideVolumesMap.Dispose();
			}
			if (_deletedHideVolumes.IsCreated)
			{
				_deletedHideVolumes.Dispose();
			}

			// _sectorLookup has no IsCreated check because every constructor allocates it and the
			// _disposed flag stops a second pass.
			_sectorLookup.Dispose();
		}

		/// <summary>
		/// The local client can be set only once: it changes only when none is set yet and the new
		/// one is non-null. Later calls return false and keep the first client. The
		/// non-short-circuit &amp; still gives the same truth table as &amp;&amp;.
		/// </summary>
		public bool SetLocalClient(Client client)
		{
			var changed = _localClient.IsNull & !client.IsNull;
			if (changed)
			{
				_localClient = client;
			}

			return changed;
		}

		/// <summary>
		/// The Contains check keeps each zone in the list at most once per Update; the list is
		/// drained and cleared at the end of Update.
		/// </summary>
		public void EnqueueForScriptUpdate(Zone zone)
		{
			if (!_enqueuedForScriptUpdate.Contains(zone))
			{
				_enqueuedForScriptUpdate.Add(zone);
			}
		}

		/// <summary>
		/// Order per call: every zone's own Update, inbound ops, then local ops if a local client
		/// exists, the pending clipboard push, and finally the queued script updates. A failed
		/// inbound batch returns at once and leaves local ops and script updates for the next call.
		/// Any exception is stored in LastException and reported as UnhandledException without
		/// clearing the script queue.
		/// </summary>
		public BoardUpdateResult Update(IHostLink<DumbLocalMessageQueue> hostLink, ExternalSyncManager externalSyncManager)
		{
			var zones     = _zones.List;
			var zoneCount = zones.Count;

			for (var i = 0; i < zoneCount; i++) {
				zones[i].Update();
			}

			try {
				var inboundResult = ApplyInboundOperations(externalSyncManager);
				if (inboundResult != BoardUpdateResult.Success) { return inboundResult; }
				
				if (_localClient != Client.Null) {
					ApplyAndSendLocalOperations(hostLink);
				}

				MaybePushClipboardString();

				{
					// The count is read once, so zones enqueued while scripts run fall after it
					// and are removed by the Clear below without running this frame.
					var toScriptUpdate = _enqueuedForScriptUpdate.Count;
					for (var i = 0; i < toScriptUpdate; i++)
					{
						_enqueuedForScriptUpdate[i].UpdateScripts(this);
					}					
				}
				_enqueuedForScriptUpdate.Clear();
				return BoardUpdateResult.Success;
			} catch(Exception ex) {
				LastException = ex;
				return BoardUpdateResult.UnhandledException;
			}
		}

		/// <summary>
		/// Does not call Initialize; the caller must supply a presentation before the board is
		/// materialized.
		/// </summary>
		public static Board CreateBoardFromState(ICreaturePresentation creaturePresentation, IHideVolumePresentation hideVolumePresentation, IGmBlockPresentation gmBlockPresentation, ITimeProvider timeProvider, IBoardModificationTracker boardModificationTracker, ulong mostRecentGlobalId)
		{
			return new Board(creaturePresentation, hideVolumePresentation, gmBlockPresentation, timeProvider, boardModificationTracker, DEFAULT_ACTIVE_HISTORY_LENGTH) {
				_mostRecentGlobalId = mostRecentGlobalId
			};
		}

		/// <summary>
		/// Returns the client's history, creating it with the board's active history length on
		/// first use unless errorIfMissing asks for an exception instead. An id at or past
		/// MAX_PLAYER_COUNT throws.
		/// </summary>
		private ClientHistory ClientHistory(Client client, bool errorIfMissing = false) {
			var i = client.Id;
			if (i >= ClientHistories.Length) {
				throw new Exception("Id is outside bounds of client array. clientId=" + client.Id);
			}
			var history = ClientHistories[i];
			if (history == null) {
				if (errorIfMissing) {
					throw new Exception("No history found for client with id" + client.Id);
				}
				history = new ClientHistory(_activeHistoryLength);
				ClientHistories[i] = history;
			}
			return history;
		}

		/// <summary>
		/// Never creates a history. A null client, or one that has never made a history op, gives
		/// false and a null history.
		/// </summary>
		private bool MaybeClientHistory(Client client, out ClientHistory history) {
			if (client.IsNull) {
				history = null;
				return false;
			}
			var i = client.Id;
			history = ClientHistories[i];
			return history != null;
		}

		/// <summary>
		/// Committed messages advance the global id and uncommitted ones the local id. Each must be
		/// strictly greater than the last seen, so a global id of 7 after 6 passes and 6 after 6
		/// fails the hard assert. Uncommitted messages must also come from the local client.
		/// </summary>
		public void TrackHistoryIds(MessageInfo info) {
			var ids = info.Ids;
			if (ids.IsCommitted) {
				BDebug.AssertHard(ids.GlobalHistoryId > _mostRecentGlobalId, "GlobalId {0} <= {1} : {2}", ids.GlobalHistoryId, _mostRecentGlobalId, info);
				_mostRecentGlobalId = ids.GlobalHistoryId;
			} else {
				BDebug.AssertHard(info.Client == _localClient, "Change with no global id made by non local client");
				BDebug.AssertHard(ids.LocalHistoryId > _mostRecentLocalId, "LocalId {0} <= {1} : {2}", ids.LocalHistoryId, _mostRecentLocalId, info);
				_mostRecentLocalId = ids.LocalHistoryId;
			}
		}

		/// <summary>
		/// Returns 0 without work when the local client has no history yet.
		/// </summary>
		public int FlushMessagesForOldDestination(ClientGuid newDestination)
		{
			ClientHistory clientHistory;
			if (!MaybeClientHistory(LocalClient, out clientHistory)) {
				return 0;
			}

			return clientHistory.FlushMessagesForOldDestination(this, newDestination);
		}

		/// <summary>
		/// The local ops are applied to this board first and then the same queue is submitted to
		/// the host, so local effects show before the host confirms them. Clearing afterwards keeps
		/// an op from being applied or sent twice.
		/// </summary>
		public void ApplyAndSendLocalOperations(IHostLink<DumbLocalMessageQueue> hostLink)
		{
			if (_localOps.Count > 0) {
				_localOps.UnpackAndApplyAll(this, hostLink);
				hostLink.SubmitToHost(_localOps);
				_localOps.Clear();
			}
		}

		/// <summary>
		/// MigrateInactive runs only after a non-empty batch applies successfully; a failed batch
		/// returns its result without trimming histories.
		/// </summary>
		public BoardUpdateResult ApplyInboundOperations(ExternalSyncManager externalSyncManager)
		{
			if (_inboundOps.Count > 0) {
				var result = _inboundOps.UnpackAndApplyAllRemovingApplied(externalSyncManager, this);
				if (result != BoardUpdateResult.Success) {
					return result;
				}
				MigrateInactive();
			}
			return BoardUpdateResult.Success;
		}

		/// <summary>
		/// Only history ops reach a history, and it is always the local client's history, whatever
		/// client the message names; other kinds succeed without doing anything.
		/// </summary>
		public BoardUpdateResult Commit(MessageInfo info) {
			if (OrderedMessageHelper.IsHistoryOp(info.Kind))
			{
				var history = ClientHistory(_localClient);

				return history.Commit(this, info);
			}

			return BoardUpdateResult.Success;
		}

		/// <summary>
		/// Runs once per frame after Update. Clean zones with changed hide volumes and dirty zones
		/// are handled by separate paths, then realtime elements are batched, and if the
		/// presentation supports physics, rigid bodies are written and simulated. Every job
		/// scheduled here is completed before the method returns. A failing presentation update
		/// gives UnhandledException without setting LastException.
		/// </summary>
		public BoardUpdateResult Materialize()
		{
			try
			{
				if (BoardPresentation?.Update() == PresentUpdateResult.SomeFailed)
				{
					return BoardUpdateResult.UnhandledException;
				}


				// One handle list serves every phase: first the hide volume jobs of clean zones,
				// then one slot per dirty zone, then the realtime passes, then one slot per zone
				// for physics writes.
				using (var jobHandles = new NativeList<JobHandle>(_zones.Count, Allocator.TempJob))
				{
					var zones     = _zones.List;
					var zoneCount = zones.Count;
					_dirtyZones.Clear();
					for (var i = 0; i < zoneCount; i++)
					{
						var zone = zones[i];
						zone.Presentation?.HandleMissingPlaceables();
						// A dirty zone is re-materialized in full and its hide volumes are applied
						// only after that finishes; a clean zone with changed hide volumes gets
						// its hide volume job right away.
						if (zone.IsDirty)
						{
							_dirtyZones.Add(zone);
						}
						else if (zone.HideVolumesDirty)
						{
							var handle = zone.ApplyHideVolumes(new JobHandle(), Time);
							jobHandles.Add(in handle);
						}

						// The fog flag is read and cleared in one call, so each fog change is
						// reported to the tracker once.
						if (zone.GetAndClearFogModifiedState())
						{
							ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone.Coord, ChangeKind.Additive);
						}
					}

					JobHandle.ScheduleBatchedJobs();
					// physicsWrites gathers every hide volume job; the rigid body writes below
					// start from it, so they wait for those jobs.
					var physicsWrites = JobHandle.CombineDependencies(jobHandles);
					var dirtyZoneCount = _dirtyZones.Count;

					if (dirtyZoneCount > 0)
					{
						// Shrinking or growing the list drops the clean-zone handles, which are
						// already folded into physicsWrites, and leaves one slot per dirty zone.
						jobHandles.ResizeUninitialized(dirtyZoneCount);

						for (var i = 0; i < dirtyZoneCount; i++)
						{
							jobHandles[i] = _dirtyZones[i].Presentation.MaterializePass1(Time, BoardPresentation.ShaderStateManager, new JobHandle());
						}

						JobHandle.ScheduleBatchedJobs();

						// These two write to different places so, can be done in parallel
						var dependencies = JobHandle.CombineDependencies(jobHandles);

						for (var i = 0; i < dirtyZoneCount; i++)
						{
							// Pass 2 of every dirty zone waits on pass 1 of all dirty zones, not
							// only its own.
							jobHandles[i] = _dirtyZones[i].Presentation.MaterializePass2(BoardPresentation.ShaderStateManager, dependencies);
						}

						JobHandle.ScheduleBatchedJobs();

						dependencies = JobHandle.CombineDependencies(jobHandles);
						// Both passes must finish before PostMaterialize, which runs on the main
						// thread.
						dependencies.Complete();

						for (var i = 0; i < dirtyZoneCount; i++)
						{
							_dirtyZones[i].Presentation.PostMaterialize();
						}

						// Need to wait for previous to complete first so we can do Burst memcpy in final step 
						for (var i = 0; i < dirtyZoneCount; i++)
						{
							// Hide volumes for dirty zones are applied only now, after the
							// completed materialization they depend on.
							if (!_dirtyZones[i].HideVolumesDirty)
							{
								continue;
							}
							physicsWrites = JobHandle.CombineDependencies(physicsWrites, _dirtyZones[i].ApplyHideVolumes(dependencies, Time));
							continue;
						}
					}

					
					jobHandles.Clear();
					_tempZonesForRealtimeUpdates.Clear();
					for (var i = 0; i < zoneCount; i++) {
						var zone = zones[i];
						// Only zones the presentation picks get realtime updates; the same zones
						// are kept in the scratch list for pass 2.
						if (BoardPresentation.ShouldUpdateRealtimeElements(zone.Code)) {
							_tempZonesForRealtimeUpdates.Add(zone);
							var handle = zones[i].BatchDynamicPass1(BoardPresentation.ShaderStateManager, new JobHandle());
							jobHandles.Add(in handle);
						}
					}

					//Dynamic data
					var dynamicBakeHandle = JobHandle.CombineDependencies(jobHandles);
					// Pass 1 is completed before the main-thread pass 2 loop, which schedules each
					// zone with no dependency.
					dynamicBakeHandle.Complete();
					var dynamicZonesCount = _tempZonesForRealtimeUpdates.Count;
					for (var i = 0; i < dynamicZonesCount; i++)
					{
						var z = _tempZonesForRealtimeUpdates[i];
						z.BatchDynamicPass2(new JobHandle());
					}

					// Reuses the list with one slot per zone; zones with nothing to write still
					// get a handle.
					jobHandles.ResizeUninitialized(zoneCount);

					var bakeColliders        = new JobHandle();
					var hasPhysicsSimulation = BoardPresentation != null && BoardPresentation.SupportsPhysics;
					if (hasPhysicsSimulation)
					{
						// Running prefix sums give each zone its slice of the shared body and
						// motion arrays. With rigid body counts 4, 0 and 2, the zones get bases 0,
						// 4 and 4, and the total of 6 sizes the static body array.
						var rigidBodyBase  = 0;
						var motionBase	   = 0;
						using (var jobHandleArgs = new NativeArray<(int rigidBodyBase, int rigidBodyCount, int motionBase, int motionDatumCount)>(zoneCount, Allocator.TempJob, NativeArrayOptions.UninitializedMemory)) {
							for (var i = 0; i < zoneCount; i++) {
								zones[i].GetRigidBodyCounts(out var rigidBodyCount, out var motionDatumCount);
								jobHandleArgs[i] = (rigidBodyBase, rigidBodyCount, motionBase, motionDatumCount);
								rigidBodyBase += rigidBodyCount;
								motionBase	  += motionDatumCount;
							}

							// If preparation fails, no zone writes bodies and bakeColliders stays
							// a default handle, which completes at once below.
							if (BouncePhysics.TryPrepForSimulate(BoardPresentation, rigidBodyBase, motionBase, out var staticBodies, out var dynamicBodies, out var motionData, out var motionVelocity, out _, out var simulateHandle)) {
								for (var i = 0; i < zoneCount; i++) {
									var (rigidBodyBase2, rigidBodyCount, motionBase2, motionDatumCount) = jobHandleArgs[i];
									// Each zone's write chain begins with physicsWrites, so no
									// body is written before the hide volume jobs finish.
									var handle = physicsWrites;

									// If any of these handles fail, that's fine, their dependants don't actually care about them
									var localHandle = rigidBodyCount != 0 ? zones[i].WriteStaticRigidBodies(staticBodies, rigidBodyBase2, new JobHandle()) : new JobHandle();
									handle = JobHandle.CombineDependencies(handle, localHandle);

									// Zones with no motion data skip the dynamic body and motion
									// writes.
									if (motionDatumCount != 0) {
										var handle1 = handle;
										var handle2 = zones[i].WriteDynamicRigidBodies(dynamicBodies, motionBase2, new JobHandle());
										var handle3 = zones[i].WriteMotionData(motionData, motionVelocity, motionBase2, new JobHandle());

										handle = JobHandle.CombineDependencies(handle1, handle2, handle3);
									}

									jobHandles[i] = handle;
								}

								var handles = JobHandle.CombineDependencies(jobHandles);
								// Simulate is told whether any zone was re-materialized this
								// frame.
								bakeColliders = BouncePhysics.Simulate(dirtyZoneCount != 0, handles, ref simulateHandle);
								JobHandle.ScheduleBatchedJobs();
							}
						}
					}
					else
					{
						bakeColliders = new JobHandle();
					}

					if (hasPhysicsSimulation)
					{
						// The simulation must finish before its events are dispatched on the main
						// thread.
						bakeColliders.Complete();
						BouncePhysics.PostPhysicsEventDispatch(BoardPresentation);
					}

					// Wait until the handlers for the zones are completed
					physicsWrites.Complete();
				}

				return BoardUpdateResult.Success;
			}
			catch (Exception ex)
			{
				LastException = ex;
				return BoardUpdateResult.UnhandledException;
			}
		}

		/// <summary>
		/// Trims every existing history and drops unreachable entries, passing the array index as
		/// the client id. Convert.ToByte would throw for an array over 255 entries; with 16 it
		/// cannot.
		/// </summary>
		private void MigrateInactive()
		{
			var range  = Convert.ToByte(ClientHistories.Length);

			for (byte i=0; i<range; i++)
			{
				var history = ClientHistories[i];
				history?.TrimHistoryLengthAndRemoveUnreachable(i, this);
			}
		}

		/// <summary>
		/// Does nothing when no zone exists at the coordinate; it never creates one.
		/// </summary>
		internal void MakeInactive(short3 zoneCoord, byte clientId)
		{
			Zone zone;
			if (TryGetZone(zoneCoord, out zone))
			{
				zone.MakeInactive(new Client(clientId));
			}
		}

		/// <summary>
		/// The second group of names are aliases with the same values, so Sync equals Load and Gm
		/// equals Additive, and a switch cannot list both names of a pair.
		/// </summary>
		public enum ChangeKind
		{
			Invalid = 0,
			Load = 1,
			Placeable = 2,
			Additive = 3,

			// The names the sync manager gives these: party (placeable) changes go to the full
			// persist, GM changes to the additive file, sync changes come in from loading.
			None = Invalid,
			Sync = Load,
			Party = Placeable,
			Gm = Additive,
		}
		/// <summary>
		/// Waits for the deserialization job before returning, so the sector's zones are complete
		/// when the caller sees the change kind. The set of removed hide volume ids recorded by
		/// RemoveHideVolumeOp is passed along.
		/// </summary>
		public ChangeKind DeserializePersistedSectorIntoBoard(SubBoardSectorId id, Reader reader, DeserializeApproach approach)
		{
			var (_, changeKind, job) = Sector.DeserializeForPersistence(this, id, _deletedHideVolumes, _zones, reader, approach);
			job.Complete();

			return changeKind;
		}
		public enum DeserializeApproach
		{
			ApplyAll,
			ExcludeThingsThatWillBeInAnAdditiveFile,
			ApplyAdditively,
		}

		/// <summary>
		/// A sector's index is its position in _sectors and _sectorLookup maps its id to that
		/// index. Nothing here removes sectors, so stored indices stay valid. A missing sector is
		/// created and registered.
		/// </summary>
		public Sector GetSector(SubBoardSectorId sectorId, int initialZonesCapacity = MAX_PLAYER_COUNT)
		{
			if (!TryGetSector(sectorId, out var sector)) {
				int index = _sectors.Count;
				sector = new Sector(sectorId, index, initialZonesCapacity);
				_sectorLookup[sectorId] = index;
				_sectors.Add(sector);
			}
			return sector;
		}

		public bool TryGetSector(SubBoardSectorId sectorId, out Sector sector)
		{

			if (_sectorLookup.TryGetValue(sectorId, out var index)) {
				sector = _sectors[index];
				return true;
			} else {
				sector = null;
				return false;
			}
		}

		public bool ContainsSector(SubBoardSectorId sectorId)
			=> _sectorLookup.ContainsKey(sectorId);

		/// <summary>
		/// Appends in creation order and skips null slots.
		/// </summary>
		public void AppendAllSectorIds(BList<SubBoardSectorId> ids)
		{
			var count = _sectors.Count;
			for (var i = 0; i < count; i++)
			{
				var sector = _sectors[i];
				if (sector != null)
				{
					ids.Add(sector.Id);
				}
			}
		}

		/// <summary>
		/// Both corners are floored to zone coordinates, so a max exactly on a zone edge counts the
		/// next zone. Enclosed zones are those not on any face of the box. Spanning zones 0 to 3 on
		/// each axis gives counts of 4, 2*2*2 = 8 enclosed, 64 total and 56 intersected; a box
		/// inside one zone gives 0 enclosed and 1 intersected.
		/// </summary>
		public static void ZonesInBounds(Bounds bounds, out short3 minZoneCoord, out short3 maxZoneCoord, out int enclosedZonesCount, out int intersectedZonesCount)
		{
			var minZoneF	= bounds.min / Zone.SIDE_LENGTH_I;
			var maxZoneF	= bounds.max / Zone.SIDE_LENGTH_I;
			var minZone	 = bmath.floorToShort((float3) minZoneF);
			var maxZone	 = bmath.floorToShort((float3) maxZoneF);
			var zoneCounts = maxZone - minZone + 1;


			var enclosedZones    = math.max(0, zoneCounts.x - 2) * math.max(0, zoneCounts.y - 2) * math.max(0, zoneCounts.z - 2);
			var totalZones       = bmath.cproduct(zoneCounts);
			var intersectedZones = totalZones - enclosedZones;

			minZoneCoord          = minZone;
			maxZoneCoord          = maxZone;
			enclosedZonesCount    = enclosedZones;
			intersectedZonesCount = intersectedZones;
		}

		/// <summary>
		/// GetZone creates a missing zone, gives it the current BoardPresentation and registers it
		/// with its sector; the TryGetZone overloads never create.
		/// </summary>
		public Zone GetZone(short3 coord) => GetZone(coord.x, coord.y, coord.z);
		private Zone GetZone(short x, short y, short z)
		{
			var code = ZoneCode.Encode(x, y, z);
			if (!_zones.TryGetValue(code, out var zone))
			{
				zone              = new Zone(this, new short3(x, y, z), BoardPresentation, 0, true, null);
				_zones[code]      = zone;
				GetSector(zone.SubBoardSectorId, MAX_PLAYER_COUNT).RegisterZone(zone);
			}
			return zone;
		}
		public bool TryGetZone(short x, short y, short z, out Zone zone)
		{
			var code = ZoneCode.Encode(x, y, z);
			return _zones.TryGetValue(code, out zone);
		}

		public bool TryGetZone(short3 v, out Zone zone)
		{
			var code = ZoneCode.Encode(v.x, v.y, v.z);
			return _zones.TryGetValue(code, out zone);
		}

		/// <summary>
		/// Works on the union of the old and new bounds grown by 3 units on every side, so zones
		/// the highlight just left are updated too. Only loaded, presenting zones are touched, and
		/// the jobs are completed before returning.
		/// </summary>
		public void UpdateHighlight(Bounds previousBounds, Bounds newBounds)
		{
			if (BoardPresentation == null)
			{
				return;
			}

			var prevAndNew = previousBounds;
			prevAndNew.Encapsulate(newBounds);

			var boundsExpansionSize = new Vector3(3f, 3f, 3f);
			prevAndNew.SetMinMax(prevAndNew.min - boundsExpansionSize, prevAndNew.max + boundsExpansionSize);

			ZonesInBounds(prevAndNew, out var minZoneCoord, out var maxZoneCoord, out _, out _);
			// Used only as the starting capacity of the handle list, which grows as zones add
			// handles.
			var zoneCount = bmath.cproduct(maxZoneCoord - minZoneCoord);

			using var handles = new NativeList<JobHandle>(zoneCount, Allocator.TempJob);
			for (var z = minZoneCoord.z; z <= maxZoneCoord.z; z++)
			{
				for (var y = minZoneCoord.y; y <= maxZoneCoord.y; y++)
				{
					for (var x = minZoneCoord.x; x <= maxZoneCoord.x; x++)
					{
						if (TryGetZone(x, y, z, out var zone) && zone.IsPresenting)
						{
							var handle = zone.UpdateHighlight(prevAndNew, newBounds, Time);
							handles.Add(in handle);
						}
					}
				}
			}

			var handle2 = JobHandle.CombineDependencies(handles);
			handle2.Complete();
		}

		/// <summary>
		/// The bounds are padded by 4 units before being turned into tile indices and then zone
		/// coordinates. Each presenting zone adds its jobs to the shared list, and all of them
		/// complete before returning, so the visitor struct has finished when the call ends.
		/// </summary>
		public void VisitAllPresentedAssetsInBounds<T>(Bounds bounds, T visitor)
			where T : unmanaged, PlacableVisitor<T>
		{
			using var handles = new NativeList<JobHandle>(17, Allocator.Temp);

			var worldMin    = (float3) bounds.min - 4;;
			var worldMax    = (float3) bounds.max + 4;;
			var tileMin     = AssetMath.ToTileIndex(worldMin);
			var tileMax     = AssetMath.ToTileIndex(worldMax);
			var zoneCoordMin = AssetMath.IndexedPositionToZoneCoords(tileMin);
			var zoneCoordMax = AssetMath.IndexedPositionToZoneCoords(tileMax);

			for (var z = zoneCoordMin.z; z <= zoneCoordMax.z; z++)
			{
				for (var y = zoneCoordMin.y; y <= zoneCoordMax.y; y++)
				{
					for (var x = zoneCoordMin.x; x <= zoneCoordMax.x; x++)
					{
						if (TryGetZone(x, y, z, out var zone) && zone.IsPresenting)
						{
							zone.VisitAllPresentedAssetsInBounds(handles, bounds, visitor, BoardPresentation.ShaderStateManager, Time);
						}
					}
				}
			}

			var handle2 = JobHandle.CombineDependencies(handles);
			handle2.Complete();
		}

		/// <summary>
		/// Looks the placeable up in the zone computed from the reference itself.
		/// </summary>
		public unsafe bool TryGetAssetInfo(PlaceableRef placeableRef,
			out PlaceableKind placeableKind, out Zone zone, out uint zoneLocalLayoutId, out NGuid assetId,
			out Client lastOwner)
			=> TryGetAssetInfoFromPointer(
				placeableRef.GetUnsafePtr(),
				placeableRef.ComputeZoneCoord(),
				out placeableKind, out zone, out zoneLocalLayoutId, out assetId, out lastOwner);

		/// <summary>
		/// Looks the pointer up in the zone at zoneCoord only; a zone that is not loaded, or a
		/// pointer into none of its sets, gives false.
		/// </summary>
		private unsafe bool TryGetAssetInfoFromPointer(Placeable* ptr, short3 zoneCoord,
			out PlaceableKind placeableKind, out Zone zone, out uint zoneLocalLayoutId, out NGuid assetId,
			out Client lastOwner)
		{
			// A matching zone overwrites the zone out parameter with the zone that owns the
			// pointer; on failure every output is set to its unset value.
			if (TryGetZone(zoneCoord, out zone) && zone.TryGetAssetInfoFromPointer(ptr, out zone, out var layoutPtr, out lastOwner))
			{
				placeableKind = layoutPtr->Kind;
				zoneLocalLayoutId = layoutPtr->CzaLocalUniqueId;
				assetId = layoutPtr->AssetId;
				return true;
			}
			placeableKind = PlaceableKind.Unknown;
			zoneLocalLayoutId = PlaceableLayout.UNSET_LAYOUT_ID;
			assetId = default;
			lastOwner = Client.Null;
			return false;
		}

		/// <summary>
		/// Called from Initialize so zones that existed before the presentation get it.
		/// </summary>
		private void SetPresenterOnAllZones()
		{
			var zones     = _zones.List;
			var zoneCount = zones.Count;
			for (var i = 0; i < zoneCount; i++)
			{
				zones[i].SetPresenter(BoardPresentation, Time);
			}
		}

		public LinkedSelection MakeSelection(Bounds bounds)
		{
			// Stamps the selection with the latest committed global id and the latest locally
			// enqueued id, which fixes the history position the selection refers to.
			return new LinkedSelection(_localClient, bounds, new HistoryIds(_mostRecentGlobalId, _localOps.MostRecentlyEnqueuedLocalId));
		}
		/// <summary>
		/// Created on first use like ClientHistory, but there is no bounds check of its own: an id
		/// past the array throws from the array index.
		/// </summary>
		private ClientClipboard ClientClipboard(Client client, bool errorIfMissing = false) {
			var id        = client.Id;
			var clipboard = ClientClipboards[id];
			if (clipboard == null) {
				if (errorIfMissing) {
					throw new Exception("No history found for client with id" + client.Id);
				}
				clipboard = new ClientClipboard(client);
				ClientClipboards[id] = clipboard;
			}
			return clipboard;
		}

		/// <summary>
		/// This and the edit methods below it only queue an op; the board changes when Update
		/// applies the op through the matching ApplyOp, and the same op is then sent to the host.
		/// </summary>
		public void DeleteSingleAsset(Selection assetAttrs, short3 zoneCoord, Client zoneClient)
		{
			var op = new DeleteSingleAssetOp(zoneCoord, zoneClient, assetAttrs);
			_localOps.Push(this, _localClient, PayloadKind.DeleteSingleAsset, in op);
		}

		public void DeleteAssetsInSelection(LinkedSelection selection) { 
			BDebug.AssertHard(selection.Client == _localClient, "Selection was for a board not owned by this client");
			var op = new DeleteAssetsInSelectionOp(in selection);
			_localOps.Push(this, _localClient, PayloadKind.DeleteAssetsInSelection, in op);
		}

		public void CopyAssetsInSelection(LinkedSelection selection) { 
			BDebug.AssertHard(selection.Client == _localClient, "Selection was for a board not owned by this client");
			var op = new CopyOp(selection);
			_localOps.Push(this, _localClient, PayloadKind.Copy, in op);
		}
		
		/// <summary>
		/// The copy is queued before the delete, so when they are applied the copy captures the
		/// assets before they are removed.
		/// </summary>
		public void CutAssetsInSelection(LinkedSelection selection) { 
			BDebug.AssertHard(selection.Client == _localClient, "Selection was for a board not owned by this client");
			var copyOp = new CopyOp(selection);
			_localOps.Push(this, _localClient, PayloadKind.Copy, in copyOp);
			var deleteOp = new DeleteAssetsInSelectionOp(in selection);
			_localOps.Push(this, _localClient, PayloadKind.DeleteAssetsInSelection, in deleteOp);
		}

		public void PasteCopied(float3 position, byte angle, ulong debugId = 0)
		{
			var op = new PasteCopiedOp(position, angle, debugId);
			_localOps.Push(this, _localClient, PayloadKind.PasteCopied, in op);
		}

		public void Undo()
		{
			var op = new UndoOp();
			_localOps.Push(this, _localClient, PayloadKind.Undo, in op);

		}

		public void Redo()
		{
			var op = new RedoOp();
			_localOps.Push(this, _localClient, PayloadKind.Redo, in op);

		}

		public void AddAsset(PlaceableKind kind, NGuid assetId, float3 origin, float angle, ShaderState.DropInAnimationKind localDropIn, ulong debugId = 0)
		{
			// Tiles snap to 90-degree steps and props to the finer rotation step; an Unknown or
			// out-of-range kind throws before anything is queued.
			var encodedAngle = kind switch
			{
				PlaceableKind.Tile => AssetMath.EncodeAngleSnappingTo90(angle),
				PlaceableKind.Prop => AssetMath.EncodeAngleSnappingToRotationStep(angle),
				PlaceableKind.Unknown => throw new Exception("Tried to AddAsset of kind 'Unknown'"),
				_ => throw new ArgumentOutOfRangeException()
			};
			var op = new AddAssetOp(assetId, origin, encodedAngle, localDropIn, debugId);
			_localOps.Push(this, _localClient, PayloadKind.AddAsset, in op);
		}
		/// <summary>
		/// A count that is zero or negative on any axis queues nothing. The angle is always snapped
		/// to 90 degrees here.
		/// </summary>
		public void AddAssets(NGuid assetId, float3 origin, short3 count, float angle, ulong debugId = 0)
		{
			if (count.x <= 0 || count.y <= 0 || count.z <= 0)
			{
				return;
			}
			var encodedAngle = AssetMath.EncodeAngleSnappingTo90(angle);
			var op = new AddAssetsOp(assetId, origin, encodedAngle, count, debugId);
			_localOps.Push(this, _localClient, PayloadKind.AddAssets, in op);
		}

		/// <summary>
		/// Splits the data into 2048-byte parts and marks only the last as final. A 5000-byte array
		/// gives parts of 2048 and 2048, then a final part of 904; an array of exactly 2048 bytes
		/// gives a single final part, and an empty array gives one empty final part.
		/// </summary>
		public void SendPasteData(int id, byte[] dataArray) {
			int processed = 0;
			while (dataArray.Length - processed > SLAB_CHUNK_BYTE_SIZE) {
				var newData = new byte[SLAB_CHUNK_BYTE_SIZE];
				Array.Copy(dataArray, processed, newData, 0, SLAB_CHUNK_BYTE_SIZE);
				var boardOp = new PasteDataPartOp(id, false, newData);
				_localOps.Push(this, _localClient, PayloadKind.PasteDataPart, boardOp);
				processed += SLAB_CHUNK_BYTE_SIZE;
			}

			var leftoverDataCount = dataArray.Length - processed;
			var leftoverData      = new byte[leftoverDataCount];
			Array.Copy(dataArray, processed, leftoverData, 0, leftoverDataCount);

			var finalBoardOp = new PasteDataPartOp(id, true, leftoverData);
			_localOps.Push(this, _localClient, PayloadKind.PasteDataPart, finalBoardOp);
			Debug.Log("Sending paste string chunks");
		}
		
		/// <summary>
		/// Uses the local client's clipboard, creating it if needed.
		/// </summary>
		public PushStringToTsClipboardResult PushStringToTsClipboard(string clipboardString) {
			var client = LocalClient;
			var clipboard = ClientClipboard(client);
			return clipboard.MaybePushString(this, clipboardString);
		}

		public Copied GetMostRecentCopied_LocalOnly() {
			var client = LocalClient;
			return ClientClipboard(client).GetMostRecentCopied_LocalOnly();
		}

		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, UndoOp op)
		{
			var client  = info.Client;
			var history = ClientHistory(client);

			// Finds the action an undo should reverse. An UndoElem means its element is already
			// undone, so the walk continues from the node just before that element. A RedoElem
			// points at the element its undo undid, which is active again. Copies are skipped
			// because they changed nothing. With history A, B, Undo(B), the walk lands on A.
			ActionHistoryElement WalkToElement(SplittableLinkedList<HistoryElement>.Node currentNode) {
				if (currentNode == null) {
					return null;
				}
				switch(currentNode.Value)
				{
					case UndoElem undoOther:
						return WalkToElement(currentNode.ScanBackwardsForNodeContaining(undoOther.UndoneElement).Previous);
					case RedoElem redoOther:
						return redoOther.RedoneElement.UndoneElement;
					case ActionHistoryElement actionElem:
						return actionElem;
					case Copy _:
						return WalkToElement(currentNode.Previous);
				}
				throw new Exception("Unknown element type in Undo: " + currentNode.Value);
			}

			// A null element, meaning the history held nothing undoable, is passed to
			// CanUndoElement like any other result.
			var element = WalkToElement(history.Elements.Last);

			if (history.CanUndoElement(element, hostId))
			{
				// The undo job is completed before the UndoElem is recorded, so the history never
				// lists an undo whose effects are still pending.
				element.Undo(this, info.Ids, client).Complete();
				history.Push(this, new UndoElem(in op, in info, hostId, element));
				return ApplyResult.Ok;
			}
			else
			{
				// RemoveOp drops the op instead of retrying it.
				return ApplyResult.RemoveOp;
			}	
		}

		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, RedoOp op)
		{
			var client  = info.Client;
			var history = ClientHistory(client);

			// Finds the most recent undo that has not been redone yet. A RedoElem skips back past
			// the undo it redid; any other element, such as a new action or a copy, ends the
			// search with null, so a fresh action after an undo blocks redo. With A, Undo(A),
			// Redo, the walk reaches A and gives null.
			UndoElem WalkToElement(SplittableLinkedList<HistoryElement>.Node currentNode) {
				if (currentNode == null) {
					return null;
				}

				switch (currentNode.Value)
				{
					case UndoElem undoOther:
						return undoOther;
					case RedoElem redoOther:
						return WalkToElement(currentNode.ScanBackwardsForNodeContaining(redoOther.RedoneElement).Previous);
				}

				return null;
			}

			var element = WalkToElement(history.Elements.Last);

			// A redo is refused unless the undo it would reverse was recorded under the same host.
			if (element == null || element.HostId != hostId)
			{
				return ApplyResult.RemoveOp;
			}
			BDebug.AssertHard(element.UndoneElement != null, "Redo pointing to null undo op");
			element.UndoneElement.Redo(this, info.Ids, client).Complete();

			history.Push(this, new RedoElem(in op, in info, hostId, element));
			return ApplyResult.Ok;
		}

		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, AddAssetOp op)
		{
			var client  = info.Client;
			var history = ClientHistory(client);

			// Position snapping depends on the asset's kind: tiles snap to the tile grid and props
			// to the nearest hundredth. The collider bounds are computed from the unsnapped
			// origin.
			var placeableData = AssetDb.GetPlaceableData(op.AssetId);
			ref var data      = ref placeableData.Value;

			float3 normalizedPosition;

			var kind = data.Kind;
			switch (kind)
			{
				case PlaceableKind.Tile:
					normalizedPosition = AssetMath.SnapToTileGrid(op.Origin);
					break;
				case PlaceableKind.Prop:
					normalizedPosition = AssetMath.SnapPosToNearestHundredth(op.Origin);
					break;
				case PlaceableKind.Unknown:
					throw new Exception("Found attempt to spawn asset of 'Unknown' kind");
				default:
					throw new ArgumentOutOfRangeException();
			}

			var colliderBoundsBounds = AssetMath.RotateAssetBounds(in data, op.Origin, op.Angle);

			short3 zoneCoord;
			switch (kind)
			{
				case PlaceableKind.Tile:
					// Tiles find their zone from their tile index; props use the snapped position.
					zoneCoord = AssetMath.IndexedPositionToZoneCoords(AssetMath.ToTileIndex(op.Origin));
					break;
				case PlaceableKind.Prop:
					zoneCoord = BoardMath.PosToZoneCoord(normalizedPosition);
					break;
				case PlaceableKind.Unknown:
					throw new Exception("Found attempt to spawn asset of 'Unknown' kind");
				default:
					throw new ArgumentOutOfRangeException();
			}

			// When the zone is not loaded, this returns before any change is made or recorded.
			if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zoneCoord, ChangeKind.Placeable))
			{
				return ApplyResult.AreaNotLoaded;
			}

			ShaderState.DropInAnimationKind localDropIn;
			// Remote clients' assets always play the drop-in animation; only the local client
			// chooses its own.
			if (info.Client != LocalClient)
			{
				localDropIn = ShaderState.DropInAnimationKind.Animate;
			}
			else
			{
				localDropIn = op.LocalDropIn;
			}
			var zone = GetZone(zoneCoord);
			zone.AddAsset(info.Ids, client, op.AssetId, op.Angle, colliderBoundsBounds,
				normalizedPosition, Time, localDropIn, op.DebugId, out var placeables, out var layouts);

			var addedAssets = new [] {
				new AddedAssets(zone, placeables, layouts),
			};

			history.Push(this, new AddAsset(in info, hostId, in op, addedAssets));
			// Only the local client's additions are registered as uncommitted in the zone.
			if (client == LocalClient) {
				zone.RegisterUncommitted(addedAssets[0]);
			}
			return ApplyResult.Ok;
		}
		/// <summary>
		/// Places a grid of Count copies of one asset. assetSize is the rotated asset size in index
		/// units and acts as the stride, so count is the extent of the whole grid. The zone range
		/// runs from the first asset's zone to the zone holding the last asset's origin, which is
		/// why assetSize is subtracted from the far corner.
		/// </summary>
		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, AddAssetsOp op)
		{
			var assetRef = AssetDb.GetPlaceableData(op.AssetId);
			var fullTileBounds = assetRef.Value.ColliderBoundsBound.size;

			var rotatedTileSize = AssetMath.RotateTileSize(fullTileBounds, op.AngleI);
			var assetSize = AssetMath.TileRotateIndexOffset(bmath.roundToInt(
				AssetMath.RoundTileSizeForStride(fullTileBounds) * Zone.IndexScaleI
			), op.AngleI);
			var assetIndexScale = (float3)assetSize;
			var assetId = op.AssetId;
			var count = (int3)op.Count * assetSize;

			// An asset whose rounded size is zero on any axis yields nothing to place.
			if (count.x == 0 || count.y == 0 || count.z == 0) {
				return ApplyResult.Ok;
			}

			var client  = info.Client;
			var history = ClientHistory(client);

			var minAssetOrigin = AssetMath.ToTileIndex(op.Origin);
			var minZoneCoord = AssetMath.IndexedPositionToZoneCoords(minAssetOrigin);
			var minOccupantIndex = minAssetOrigin;
			var maxOccupantIndex = minOccupantIndex + count;
			var maxZoneCoord = AssetMath.IndexedPositionToZoneCoords(maxOccupantIndex - assetSize);
			var totalZoneCount = bmath.cproduct((int3)maxZoneCoord + math.int3(1) - (int3)minZoneCoord);

			var zonesAffected = 0;

			// The whole zone range must be loaded before any zone is touched.
			if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(minZoneCoord, maxZoneCoord, ChangeKind.Placeable))
			{
				return ApplyResult.AreaNotLoaded;
			}

			var debugId = op.DebugId;
			{
				using var handles = new NativeArray<JobHandle>(totalZoneCount, Allocator.Temp, NativeArrayOptions.ClearMemory);
				var addedAssets = new List<AddedAssets>(totalZoneCount);

				for (var z = minZoneCoord.z; z <= maxZoneCoord.z; z++)
				{
					for (var y = minZoneCoord.y; y <= maxZoneCoord.y; y++)
					{
						for (var x = minZoneCoord.x; x <= maxZoneCoord.x; x++)
						{
							var zone = GetZone(x, y, z);
							var zoneMinIndex = zone.IndexOrigin;
							var zoneMaxIndex = zoneMinIndex + Zone.IndexSizeI;
							// Rounds the zone's offset from the grid origin up to a whole stride,
							// so each asset lands only in the zone that holds its origin. With an
							// offset of 5 and a stride of 2, ceil(5 / 2) = 3 strides gives 6, so
							// this zone's first asset starts 6 units past the grid origin.
							var beginOccupyIndex =
								bmath.ceilToInt((float3)math.max(zoneMinIndex - minAssetOrigin, 0) / assetIndexScale) * assetSize;
							var occupyOrigin = minAssetOrigin + beginOccupyIndex;
							var occupyStart = occupyOrigin - zoneMinIndex;
							// The number of assets along each axis in this zone: the distance from
							// the first origin to the nearer of the zone end and the grid end,
							// divided by the stride and rounded up.
							var endOccupyIndex = bmath.ceilToInt((float3)(math.min(zoneMaxIndex, maxOccupantIndex) - occupyOrigin) / assetIndexScale);
							var count2 = bmath.cproduct(endOccupyIndex);
							var handle1 = zone.AddAssets(info.Ids, client, assetId, rotatedTileSize, assetSize,
								endOccupyIndex, op.AngleI, occupyStart, zoneMinIndex, Time, debugId,
								out var pLayouts, out var layouts);
							handles[zonesAffected] = handle1;
							addedAssets.Add(new AddedAssets(zone, pLayouts, layouts));
							zonesAffected++;
							// Each zone's assets take a consecutive block of debug ids, so the ids
							// stay unique across zones.
							debugId += (ulong) count2;
						}
					}
				}

				var handle = JobHandle.CombineDependencies(handles);
				// All zone jobs finish before the history entry is built from their output
				// buffers.
				handle.Complete();

				var addedAssetsArr = addedAssets.ToArray();
				history.Push(this, new AddAssets(op, info, hostId, addedAssetsArr));
				if (client == LocalClient) {
					for (int i = 0; i < addedAssetsArr.Length; i++) {
						addedAssetsArr[i].Zone.RegisterUncommitted(addedAssetsArr[i]);
					}
				}
				return ApplyResult.Ok;
			}
		}

		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, DeleteSingleAssetOp op)
		{
			var client = info.Client;
			var history = ClientHistory(client);

			if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(op.ZoneCoord, ChangeKind.Placeable))
			{
				return ApplyResult.AreaNotLoaded;
			}
			var zone = GetZone(op.ZoneCoord);

			var zoneClient = op.ZoneClient;

			DeletedSubsetOfAssets set = null;
			
			// Committed ops really delete and return the removed set; uncommitted ones only
			// disable the asset, tagged with the local history id, and leave the set null.
			var handle = info.IsCommitted
				? zone.DeleteSingleAsset(info.Ids, client, zoneClient, op.AssetAttrs, out set)
				: zone.DisableSingleAsset(info.Ids, client, zoneClient, op.AssetAttrs, info.Ids.LocalHistoryId);

			handle.Complete();
			{
				var entry = (zone, set);
				history.Push(this, new DeleteSingleAsset(in op, in info, hostId, entry));
				return ApplyResult.Ok;
			}
		}

		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, DeleteAssetsInSelectionOp op)
		{
			var client  = info.Client;
			var history = ClientHistory(client);

			var selection = op.Selection;

			// The selection's zone range and its split into boundary and interior zones size the
			// two result lists.
			ZonesInBounds(selection.Bounds,out var minZoneCoord, out var maxZoneCoord, out var numEnclosedZones, out var numIntersectedZones); 

			if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(minZoneCoord, maxZoneCoord, ChangeKind.Placeable))
			{
				return ApplyResult.AreaNotLoaded;
			}

			var intersectedZones = new List<(Zone, DeletedSubsetOfAssets)>(numIntersectedZones);
			var enclosedZones    = new List<(Zone, DeletedSubsetOfAssets)>(numEnclosedZones);

			// Committed ops delete; uncommitted ones only disable and record each zone with a null
			// set.
			if (info.IsCommitted)
			{
				DeleteInSelectionImpl(client, info.Ids, in selection, minZoneCoord, maxZoneCoord,
					numEnclosedZones + numIntersectedZones, intersectedZones, enclosedZones);
			}
			else
			{
				DisableInSelectionImpl(client, info.Ids, in selection, minZoneCoord, maxZoneCoord,
					intersectedZones, enclosedZones);

			}

			history.Push(this, new DeleteAssetsInSelection(in op, in info, hostId, intersectedZones, enclosedZones));
			return ApplyResult.Ok;
		}

		/// <summary>
		/// Zones on any face of the zone range can be partly outside the selection and test each
		/// asset against it. Interior zones lie fully inside, so only the selection's point in time
		/// is checked. Zones that are not loaded are skipped, never created.
		/// </summary>
		internal void DeleteInSelectionImpl(Client client, HistoryIds ids, in Selection selection, in short3 minZoneCoord, in short3 maxZoneCoord, int zonesCount, List<(Zone zone, DeletedSubsetOfAssets deletedSet)> intersectedZones, List<(Zone zone, DeletedSubsetOfAssets deletedSet)> enclosedZones)
		{
			using var handles = new NativeList<JobHandle>(zonesCount, Allocator.Temp);

			for (var x = minZoneCoord.x; x <= maxZoneCoord.x; x++)
			{
				for (var y = minZoneCoord.y; y <= maxZoneCoord.y; y++)
				{
					for (var z = minZoneCoord.z; z <= maxZoneCoord.z; z++)
					{
						if (TryGetZone(x, y, z, out var zone))
						{
							if ((x == minZoneCoord.x || y == minZoneCoord.y || z == minZoneCoord.z
								|| x == maxZoneCoord.x || y == maxZoneCoord.y || z == maxZoneCoord.z))
							{
								zone.DeleteIntersectingSelection(ids, client, selection, intersectedZones, handles);
							}
							else
							{
								zone.DeleteInTime(ids, client, selection.PointInTime, enclosedZones, handles);
							}
						}
					}
				}
			}

			// Every zone job finishes before the results are filtered.
			var handle = JobHandle.CombineDependencies(handles);
			handle.Complete();

			// Zones whose deleted set came out empty are disposed and dropped, so the history
			// keeps only zones that lost something.
			intersectedZones.RemoveAll(HandleEmptyDeletedSubsetOfAssets);
			enclosedZones.RemoveAll(HandleEmptyDeletedSubsetOfAssets);
		}

		/// <summary>
		/// Follows the same boundary and interior split as DeleteInSelectionImpl but only disables
		/// assets. Every loaded zone visited is recorded with a null set, since nothing was removed
		/// to keep. The initial capacity of 16 only sizes the handle list at the start.
		/// </summary>
		private void DisableInSelectionImpl(Client client, HistoryIds ids, in Selection selection, in short3 minZoneCoord, in short3 maxZoneCoord, List<(Zone zone, DeletedSubsetOfAssets deletedSet)> intersectedZones, List<(Zone zone, DeletedSubsetOfAssets deletedSet)> enclosedZones)
		{
			const int disablingReasonableZoneCount = MAX_PLAYER_COUNT;
			using var handles = new NativeList<JobHandle>(disablingReasonableZoneCount, Allocator.Temp);


			for (var x = minZoneCoord.x; x <= maxZoneCoord.x; x++)
			{
				for (var y = minZoneCoord.y; y <= maxZoneCoord.y; y++)
				{
					for (var z = minZoneCoord.z; z <= maxZoneCoord.z; z++)
					{
						if (TryGetZone(x, y, z, out var zone))
						{
							if ((x == minZoneCoord.x || y == minZoneCoord.y || z == minZoneCoord.z
								|| x == maxZoneCoord.x || y == maxZoneCoord.y || z == maxZoneCoord.z))
							{
								zone.DisableIntersectingSelection(ids, client, selection, ids.LocalHistoryId, handles);
								intersectedZones.Add((zone, null));
							}
							else
							{
								zone.DisableInTime(ids, client, selection.PointInTime, ids.LocalHistoryId,  handles);
								enclosedZones.Add((zone, null));
							}
						}
					}
				}
			}

			var handle = JobHandle.CombineDependencies(handles);
			handle.Complete();
		}

		/// <summary>
		/// A RemoveAll predicate with a side effect: an empty set is disposed in the same step that
		/// removes it from its list.
		/// </summary>
		private static bool HandleEmptyDeletedSubsetOfAssets((Zone _, DeletedSubsetOfAssets set) entry)
		{
			var set = entry.set;
			var isEmpty = set.IsEmpty;
			if (isEmpty)
			{
				set.Dispose();
			}

			return isEmpty;
		}

		/// <summary>
		/// Moves only the lower corner down by 8 units on each axis; the upper corner stays as
		/// given.
		/// </summary>
		private static void GenerousCopyZones(Bounds bounds, out short3 minZoneCoord, out short3 maxZoneCoord)
		{
			var copyBounds = new Bounds();
			copyBounds.SetMinMax(new Vector3(bounds.min.x - 8, bounds.min.y - 8, bounds.min.z - 8), bounds.max);
			ZonesInBounds(copyBounds,out minZoneCoord, out maxZoneCoord, out _, out _);
		}

		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, CopyOp op)
		{
			var client    = info.Client;
			var history   = ClientHistory(client);
			var selection = op.Selection;
			var localCopy = client == _localClient;
			var minZone = BoardMath.PosToZoneCoord(op.Selection.Bounds.min);
			var maxZone = BoardMath.PosToZoneCoord(op.Selection.Bounds.max);
			// Copying changes nothing, so the area is only checked for being loaded and is not
			// marked modified.
			if (!ModificationTracker.CheckIfIsAreaLoadedEnqueuingIfNot(minZone, maxZone))
			{
				return ApplyResult.AreaNotLoaded;
			}
			var fullCopiedContents = CopyImpl(client, localCopy, history, selection, info.IsCommitted);

			// The clipboard returns an index for the copy, and the history element keeps it to
			// refer back to the copy.
			var copyIndex = ClientClipboard(client).Push(this, client, fullCopiedContents, info.IsCommitted);
			history.Push(this, new Copy(in op, in info, hostId, copyIndex));
			return ApplyResult.Ok;
		}

		/// <summary>
		/// Runs the copy again as committed and stores the result under the given id.
		/// </summary>
		internal void CommitCopy(Client client, CopyOp op, int id)
		{
			var history   = ClientHistory(client);
			var selection = op.Selection;
			var localCopy = client == _localClient;
			var fullCopiedContents = CopyImpl(client, localCopy, history, selection, true);
			ClientClipboard(client).Commit(this, client, fullCopiedContents, id);
		}

		/// <summary>
		/// Every zone's copy job is chained onto copyHandle because all of them write the same
		/// shared maps and minimum position. The minimum starts at float.MaxValue so the first real
		/// position always replaces it. The collate job builds the final bytes. The temporaries are
		/// disposed after it, and the persistent result belongs to the caller.
		/// </summary>
		private NativeList<byte> CopyImpl(Client client, bool isForLocalClient, ClientHistory clientHistory, Selection selection, bool committed)
		{
			var perZoneData = new NativeParallelMultiHashMap<NGuid, PlaceableDataExtractedForCopy>(100, Allocator.TempJob);
			var uniqueAssetData = new NativeHashMap<NGuid, int>(20, Allocator.TempJob);
			var copyHandle = new JobHandle();
			var minPosPerZone = new NativeArray<float3>(1, Allocator.TempJob, NativeArrayOptions.ClearMemory);
			minPosPerZone[0] = new float3(float.MaxValue);

			GenerousCopyZones(selection.Bounds, out var minZone, out var maxZone);
			for (var x = minZone.x; x <= maxZone.x; x++)
			for (var y = minZone.y; y <= maxZone.y; y++)
			for (var z = minZone.z; z <= maxZone.z; z++)
			{
				if (!TryGetZone(x, y, z, out var otherZone))
				{
					continue;
				}
				
				// Because the lower corner was extended, the two lowest layers on each axis count
				// as boundary, while on the upper side only the last layer does. Boundary zones
				// test each asset against the selection; the others copy by time only.
				var collidesWithXMin = x <= minZone.x + 1;
				var collidesWithYMin = y <= minZone.y + 1;
				var collidesWithZMin = z <= minZone.z + 1;
				var collidesWithXMax = x == maxZone.x;
				var collidesWithYMax = y == maxZone.y;
				var collidesWithZMax = z == maxZone.z;

				var isBoundary      = collidesWithXMax || collidesWithYMax || collidesWithZMax || collidesWithXMin || collidesWithYMin || collidesWithZMin;

				if (isBoundary)
				{
					copyHandle = otherZone.CopyIntersecting(client, selection, perZoneData, uniqueAssetData, minPosPerZone, copyHandle);
				}
				else
				{
					copyHandle = otherZone.CopyInTime(client, selection.PointInTime, perZoneData, uniqueAssetData, minPosPerZone, copyHandle);
				}
			}

			var fullCopiedContents =
				new NativeList<byte>(0, Allocator.Persistent);
			var collateCopyJob = ClientZoneJobs.CollateCopyJob.Create(perZoneData, uniqueAssetData, minPosPerZone, fullCopiedContents);
			copyHandle = collateCopyJob.Schedule(copyHandle);
			minPosPerZone.Dispose(copyHandle);
			perZoneData.Dispose(copyHandle);
			uniqueAssetData.Dispose(copyHandle);
			copyHandle.Complete();
			return fullCopiedContents;
		}

		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, PasteDataPartOp op)
		{
			Debug.Log("Received paste string chunk");
			var clipboard = ClientClipboard(info.Client);

			// Chunks from other clients are assembled into a copy. The local client already holds
			// its own copy data, so its chunks are ignored except for the final one, which
			// completes the local copy under that id.
			if (info.Client != LocalClient) { //Make sure we only decode non local pastes
				clipboard.ReceiveCopyChunk(this, op.Id, op.Final, op.Data);
			} else if (op.Final) { //Always move onto the next copy, we already have the copyData, so don't replace
				clipboard.CompleteLocalStringCopy(op.Id);
			}

			return ApplyResult.Ok;
		}

		/// <summary>
		/// Pastes the client's current clipboard copy. The paste origin is op.Origin minus the
		/// copy's origin rotated by the paste angle. The copy's rough bounds are rotated corner by
		/// corner, and a componentwise min and max rebuild an axis-aligned box, since rotation can
		/// swap which corner is smaller.
		/// </summary>
		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, PasteCopiedOp op)
		{
			var client  = info.Client;
			var history = ClientHistory(client);
			var clipboard = ClientClipboard(client);

			var copy = clipboard.Current;
			// Pasting with an empty clipboard fails this hard assert.
			BDebug.AssertHard(copy != null, "Client clipboard empty :(");

			Debug.Log("Pasting " + copy.Assets.Length + " assets");
			var rotation = AssetMath.DecodeAngleToQuaternion(op.AngleI);
			var pasteOrigin = op.Origin - math.mul(rotation, copy.RoughBoundsInfo.Origin);
			var roughCopyBounds = copy.RoughBoundsInfo.CombinedBounds;
			var rotatedMin = math.mul(rotation, (float3) roughCopyBounds.min);
			var rotatedMax = math.mul(rotation, (float3) roughCopyBounds.max);
			var roughPasteBounds = new Bounds();
			roughPasteBounds.SetMinMax((Vector3)(math.min(rotatedMin, rotatedMax) + pasteOrigin), (Vector3)(math.max(rotatedMin, rotatedMax) + pasteOrigin));
			DebugExtension.DrawBounds(roughPasteBounds, Color.yellow, 4f);
			// The lower zone is floored and the upper one ceiled, so the range can include one
			// extra layer on the upper side.
			var minZoneExtended = bmath.floorToShort((float3)roughPasteBounds.min / Zone.SIDE_LENGTH_I);
			var maxZoneExtended = bmath.ceilToShort((float3)roughPasteBounds.max / Zone.SIDE_LENGTH_I);

			var totalZoneCount = bmath.cproduct((int3)maxZoneExtended + math.int3(1) - (int3)minZoneExtended);

			// The whole range must be loaded before any zone is changed.
			if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(minZoneExtended, maxZoneExtended, ChangeKind.Placeable))
			{
				return ApplyResult.AreaNotLoaded;
			}
			var zoneCoordsTmp = default(NativeArray<ulong>);
			// Zones push their coordinates here from inside their jobs; after the jobs finish,
			// only zones found on this stack keep their buffers.
			var zoneCoords = new NativeFixedStack<short3>(totalZoneCount, Allocator.Persistent, NativeArrayOptions.ClearMemory);
			var zonePusher = zoneCoords.GetParallelPusher();
			var createdBuffersForZones = new List<AddedAssets>(totalZoneCount);
			{
				using var handles = new NativeArray<JobHandle>(totalZoneCount, Allocator.Temp, NativeArrayOptions.ClearMemory);
				var i = 0;
				for (var z = minZoneExtended.z; z <= maxZoneExtended.z; z++)
				{
					for (var y = minZoneExtended.y; y <= maxZoneExtended.y; y++)
					{
						for (var x = minZoneExtended.x; x <= maxZoneExtended.x; x++)
						{
							var zone = GetZone(x, y, z);
							handles[i] = zone.PasteCopied(info.Ids, client, copy, op.Origin, op.AngleI,
								zonePusher, Time, zoneCoordsTmp,
								out var pastedAssetBuffer, out var layoutBuffer);
							if (info.IsCommitted)
							{
								// Committed pastes must not produce per-zone buffers.
								BDebug.AssertHard(!pastedAssetBuffer.IsCreated);
								BDebug.AssertHard(!layoutBuffer.IsCreated);
							}
							createdBuffersForZones.Add(new AddedAssets(zone, pastedAssetBuffer, layoutBuffer));
							i++;
						}
					}
				}

				var handle = JobHandle.CombineDependencies(handles);
				handle.Complete();
			}

			zonePusher.Dispose();
			var zoneCoordsTmp2 = zoneCoords.AsArray();

			// Buffers of zones that did not push their coordinate are disposed and removed, so the
			// history keeps only zones on the stack.
			createdBuffersForZones.RemoveAll(x =>
			{
				if (zoneCoordsTmp2.Contains(x.Zone.Coord))
				{
					return false;
				}

				x.Dispose();
				return true;
			});
			zoneCoords.Dispose();

			var createdBuffersForZonesArray = createdBuffersForZones.ToArray();

			history.Push(this, new PasteCopied(in op, in info, hostId, createdBuffersForZonesArray));
			if (client == LocalClient && client == LocalClient) {
				for (int i=0; i < createdBuffersForZonesArray.Length; i++) {
					createdBuffersForZonesArray[i].Zone.RegisterUncommitted(createdBuffersForZonesArray[i]);
				}
			}
			return ApplyResult.Ok;
		}
		
		/// <summary>
		/// The unlocked null check skips the lock on frames with nothing waiting. The value is
		/// checked again under the lock before it is taken, and the push itself happens outside the
		/// lock.
		/// </summary>
		private void MaybePushClipboardString() {
			if (_toPushToClipboard != null) {
				string str = null;
				lock (_clipboardStringLock) {
					if (_toPushToClipboard != null) {
						str = _toPushToClipboard;
						_toPushToClipboard = null;
					}
				}
				if (str != null) {
					DirtyClipboardHelper.PushToClipboard(str);
				}
			}
		}
		
		/// <summary>
		/// Only a strictly newer id replaces the pending text. After id 5, id 4 is ignored and id 6
		/// is accepted. An id of -1 always replaces the text but leaves the stored id unchanged.
		/// </summary>
		public void MaybeSetClipboardString(int id, string str) {
			lock (_clipboardStringLock) {
				if (id > _clipboardStringId) {
					_clipboardStringId  = id;
					_toPushToClipboard = str;
				}
				else if (id == -1) {
					_toPushToClipboard = str;
				}
			}
		}

		/// <summary>
		/// Fog is applied per zone as rows of 16-bit masks along x, filled over y and z ranges that
		/// are trimmed only in the first and last zones. Interior zones get full rows, from 0 to
		/// the zone side. Add ORs the mask into each row and Remove ANDs its complement.
		/// </summary>
		private void FogRegionImpl(in FogRegionOp regionOp)
		{
			var bounds = regionOp.Bounds;
			ZonesInBounds(bounds,out var minZone, out var maxZone, out var numEnclosedZones, out var numIntersectedZones);
			for (var z = minZone.z; z <= maxZone.z; z++)
			{
				var zoneMinZ = z == minZone.z ? bmath.floorToShort(bounds.min.z - (z * Zone.SIDE_LENGTH_I)) : 0;
				var zoneMaxZ = z == maxZone.z ? bmath.ceilToShort(bounds.max.z - (z * Zone.SIDE_LENGTH_I)) : Zone.SIDE_LENGTH_I;
				for (var y = minZone.y; y <= maxZone.y; y++)
				{
					var zoneMinY = y == minZone.y ? bmath.floorToShort(bounds.min.y - (y * Zone.SIDE_LENGTH_I)) : 0;
					var zoneMaxY = y == maxZone.y ? bmath.ceilToShort(bounds.max.y - (y * Zone.SIDE_LENGTH_I)) : Zone.SIDE_LENGTH_I;
					for (var x = minZone.x; x <= maxZone.x; x++)
					{
						var zone = GetZone(x, y, z);

						var minXFlag = ushort.MaxValue;
						if (x == minZone.x)
						{
							var minXFlagOffset = bmath.floorToShort(bounds.min.x - (x * Zone.SIDE_LENGTH_I));
							// Shifting the all-ones mask left clears the bits below the bounds'
							// start. With an offset of 3, 0xFFFF becomes 0xFFF8 once truncated to
							// 16 bits.
							minXFlag <<= minXFlagOffset;
						}

						if (x == maxZone.x)
						{
							var maxXFlagOffset = bmath.ceilToShort(bounds.max.x - (x * Zone.SIDE_LENGTH_I));
							// Keeps only the bits below the rounded-up end. With an end offset of
							// 7 the mask is 0x7F, and combined with the start offset of 3 the row
							// mask becomes 0x78, covering bits 3 to 6.
							var maxXFlag       = (1 << maxXFlagOffset) - 1;
							minXFlag &= (ushort) maxXFlag;
						}

						switch (regionOp.Action)
						{
							case FogRegionOp.FogAction.Add:
								zone.ApplyFogRowsUsingOr(minXFlag, zoneMinY, zoneMaxY, zoneMinZ, zoneMaxZ);
								break;
							case FogRegionOp.FogAction.Remove:
								zone.ApplyFogRowsUsingAnd((ushort)~minXFlag, zoneMinY, zoneMaxY, zoneMinZ, zoneMaxZ);
								break;
							default:
								throw new ArgumentOutOfRangeException();
						}
					}
				}
			}

			ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(minZone, maxZone, ChangeKind.Additive);
		}

		public void AddFog(Bounds bounds)
		{
			_localOps.Push(this, _localClient, PayloadKind.AddFog, new FogRegionOp(bounds, FogRegionOp.FogAction.Add));
		}

		public void RemoveFog(Bounds bounds)
		{
			_localOps.Push(this, _localClient, PayloadKind.AddFog, new FogRegionOp(bounds, FogRegionOp.FogAction.Remove));
		}

		/// <summary>
		/// The area must be loaded before any fog row changes; FogRegionImpl creates zones as
		/// needed.
		/// </summary>
		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, FogRegionOp regionOp)
		{
			var (minZoneCoord, maxZoneCoord) = BoardMath.BoundsToMinMaxZoneCoords(regionOp.Bounds);
			if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(minZoneCoord, maxZoneCoord, ChangeKind.Additive))
			{
				return ApplyResult.AreaNotLoaded;
			}
			FogRegionImpl(in regionOp);
			return ApplyResult.Ok;
		}

		public bool TryGetGmBlock(NGuid id, out GmBlock block)
		{
			return _gmBlocks.TryGetValue(id, out block);
		}

		//Makes a Set Gm Block Account for it being a Add Block specifically
		public void AddGmBlock(AtmosphereBlock gmBlock)
		{
			var op = new SetAtmosphereBlock(gmBlock, true);
			_localOps.Push(this, _localClient, PayloadKind.SetAtmosphereBlock, op);
		}
		public void AddGmBlock(TextBlock gmBlock)
		{
			var op = new SetTextBlock(gmBlock, true);
			_localOps.Push(this, _localClient, PayloadKind.SetTextBlock, op);
		}
		public void AddGmBlock(CinematicBlock gmBlock)
		{
			var op = new SetCinematicBlock(gmBlock, true);
			_localOps.Push(this, _localClient, PayloadKind.SetCinematicBlock, op);
		}

		public void RemoveGmBlock(NGuid gmBlockId)
		{
			var op = new RemoveGmBlockOp(gmBlockId);
			_localOps.Push(this, _localClient, PayloadKind.RemoveGmBlock, op);
		}

		//Unlike the other set funcs, this one is no add
		public void SetGmBlockState(GmBlock gmBlock)
		{
			// Ignores ids that do not exist. The local dictionary is updated at once, and the
			// queued op carries Add false, so applying it only refreshes state.
			if (_gmBlocks.ContainsKey(gmBlock.GetId()))
			{
				_gmBlocks[gmBlock.GetId()] = gmBlock;
				switch (gmBlock)
				{
					case AtmosphereBlock atmosphere:
					{
						var op = new SetAtmosphereBlock(atmosphere, false);
						_localOps.Push(this, _localClient, PayloadKind.SetAtmosphereBlock, op);
						break;
					}
					case TextBlock text:
					{
						var op = new SetTextBlock(text, false);
						_localOps.Push(this, _localClient, PayloadKind.SetTextBlock, op);
						break;
					}
					case CinematicBlock cinematic:
					{
						var op = new SetCinematicBlock(cinematic, false);
						_localOps.Push(this, _localClient, PayloadKind.SetCinematicBlock, op);
						break;
					}
				}
			}
		}

		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, SetAtmosphereBlock op)
		{
			// An add for an id that is already present returns Ok without touching zones or
			// presentation. A state update is checked against the zone at the block's position
			// like an add.
			if (op.Add && _gmBlocks.ContainsKey(op.Block.Id))
			{
				return ApplyResult.Ok;
			}
			if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(
				BoardMath.PosToZoneCoord(op.Block.Position), ChangeKind.Additive))
			{
				return ApplyResult.AreaNotLoaded;
			}
			ApplyBlock(op.Block, op.Add, true);
			SyncworthyGameEventsCounter++;
			return ApplyResult.Ok;
		}
		
		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, SetTextBlock op)
		{
			if (op.Add && _gmBlocks.ContainsKey(op.Block.Id))
			{
				return ApplyResult.Ok;
			}
			if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(
				BoardMath.PosToZoneCoord(op.Block.Position), ChangeKind.Additive))
			{
				return ApplyResult.AreaNotLoaded;
			}
			ApplyBlock(op.Block, op.Add, true);
			SyncworthyGameEventsCounter++;
			return ApplyResult.Ok;
		}
		
		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, SetCinematicBlock op)
		{
			if (op.Add && _gmBlocks.ContainsKey(op.Block.Id))
			{
				return ApplyResult.Ok;
			}
			if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(
				BoardMath.PosToZoneCoord(op.Block.Position), ChangeKind.Additive))
			{
				return ApplyResult.AreaNotLoaded;
			}
			ApplyBlock(op.Block, op.Add, true);
			SyncworthyGameEventsCounter++;
			return ApplyResult.Ok;
		}

		/// <summary>
		/// Always stores the block. An add also notifies the presentation, registers the id with
		/// the zone at the block's position, creating that zone if needed, and optionally marks the
		/// area. A non-add only reports a state change.
		/// </summary>
		internal void ApplyBlock(AtmosphereBlock gmBlock, bool add, bool markModified)
		{
			_gmBlocks[gmBlock.Id] = gmBlock;
			if (add)
			{
				_gmBlockPresentation?.OnGmBlockAdded(gmBlock);

				var zone = GetZone(BoardMath.PosToZoneCoord(gmBlock.Position));
				zone.RegisterGmBlock(gmBlock.Id);
				if (markModified)
				{
					ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, ChangeKind.Additive);
				}
				return;
			}
			_gmBlockPresentation?.OnGmBlockStateChanged(gmBlock);
		}
		internal void ApplyBlock(TextBlock gmBlock, bool add, bool markModified)
		{
			_gmBlocks[gmBlock.Id] = gmBlock;
			if (add)
			{
				_gmBlockPresentation?.OnGmBlockAdded(gmBlock);
				var zone = GetZone(BoardMath.PosToZoneCoord(gmBlock.Position));
				zone.RegisterGmBlock(gmBlock.Id);
				if (markModified)
				{
					ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, ChangeKind.Additive);
				}
				return;
			}
			_gmBlockPresentation?.OnGmBlockStateChanged(gmBlock);
		}
		internal void ApplyBlock(CinematicBlock gmBlock, bool add, bool markModified)
		{
			_gmBlocks[gmBlock.Id] = gmBlock;
			if (add)
			{
				_gmBlockPresentation?.OnGmBlockAdded(gmBlock);
				var zone = GetZone(BoardMath.PosToZoneCoord(gmBlock.Position));
				zone.RegisterGmBlock(gmBlock.Id);
				if (markModified)
				{
					ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, ChangeKind.Additive);
				}
				return;
			}
			_gmBlockPresentation?.OnGmBlockStateChanged(gmBlock);
		}

		/// <summary>
		/// The counter is incremented and the presentation is told of the removal even when the id
		/// is unknown or the area is not loaded. A known block is removed only after its area is
		/// marked, and only a loaded zone is unregistered from.
		/// </summary>
		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, RemoveGmBlockOp op)
		{
			SyncworthyGameEventsCounter++;
			if (_gmBlocks.TryGetValue(op.Id, out var block))
			{
				var coord = BoardMath.PosToZoneCoord(block.GetPosition());
				if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(coord, ChangeKind.Additive))
				{
					return ApplyResult.AreaNotLoaded;
				}

				if (TryGetZone(coord, out var zone))
				{
					zone.UnregisterGmBlock(op.Id);
				}

				_gmBlocks.Remove(op.Id);
			}
			_gmBlockPresentation?.OnGmBlockRemoved(op.Id);

			return ApplyResult.Ok;
		}

		internal GmDataAsset PackSelectGmBlocks(NativeHashSet<NGuid> ids) { 
			return GmDataAsset.Create(_gmBlocks, ids);
		}

		#region Hide Volumes

		/// <summary>
		/// The map gives the volume's position in the dense _hideVolumes list; both must be kept in
		/// step on every add and remove.
		/// </summary>
		private bool TryGetHideVolume(NGuid id, out HideVolume volume, out int index)
		{
			if (_hideVolumesMap.TryGetValue(id, out index))
			{
				volume = _hideVolumes[index];
				return true;
			}
			volume = default;
			return false;
		}

		public void AddHideVolume(HideVolume volume)
		{
			var op = new SetHideVolumeStateOp(volume);
			_localOps.Push(this, _localClient, PayloadKind.SetHideVolumeState, op);
		}
		
		public void SetHideVolumeState(HideVolume volume)
		{
			// The clone carries a higher version, which lets AddAndPresentHideVolumes recognize
			// older copies of the same volume as stale.
			var op = new SetHideVolumeStateOp(volume.CloneIncrementingVersion());
			_localOps.Push(this, _localClient, PayloadKind.SetHideVolumeState, op);
		}

		public void RemoveHideVolume(NGuid volumeId)
		{
			var op = new RemoveHideVolumeOp(volumeId);
			_localOps.Push(this, _localClient, PayloadKind.RemoveHideVolume, op);
		}

		private static (short3 volumeMin, short3 volumeMax) HideVolumeMinMaxZoneCoords(in HideVolume volume)
		{
			return BoardMath.BoundsToMinMaxZoneCoords(volume.Bounds);
		}
		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, SetHideVolumeStateOp op)
		{
			HideVolume volume = op.Volume;
			
			var (minZone, maxZone) = HideVolumeMinMaxZoneCoords(volume);
			if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(minZone, maxZone, ChangeKind.Additive))
			{
				return ApplyResult.AreaNotLoaded;
			}
			
			// An existing volume is replaced only if it differs; a new one is appended with the
			// map pointing at its new index. In both cases the zones are updated and creatures
			// re-evaluated within its bounds.
			if (TryGetHideVolume(volume.Id, out var hideVolume, out var index))
			{
				if (volume != hideVolume)
				{
					_hideVolumes[index] = volume;
					_hideVolumePresentation?.OnHideVolumeStateChanged(volume);
				}
			}
			else
			{
				_hideVolumesMap[volume.Id]  = _hideVolumes.Length;
				_hideVolumes.Add(in volume);
				_hideVolumePresentation?.OnHideVolumeAdded(volume);
			}
			SetHideVolumeOnZones(volume, false, true);
			ApplyAllHideVolumesWithinBoundsToCreatures(volume.Bounds);

			SyncworthyGameEventsCounter++;

			return ApplyResult.Ok;
		}

		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, RemoveHideVolumeOp op)
		{
			var id = op.HideVolumeId;
			// The id is recorded as deleted before the lookup, so it is added even when the volume
			// is unknown or its area is not loaded.
			_deletedHideVolumes.Add(id);
			if (TryGetHideVolume(id, out var volume, out var index))
			{
				var (minZone, maxZone) = HideVolumeMinMaxZoneCoords(volume);
				if (!ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(minZone, maxZone, ChangeKind.Additive))
				{
					return ApplyResult.AreaNotLoaded;
				}
				
				// RemoveAtSwapBack moves the last volume into the freed index, so the index of the
				// volume being edited must follow it. With [A, B, C] and C being edited, removing
				// A sets the live index to 0, where C lands.
				if (index == _indexOfVolumeInLiveMode)
				{
					// Removing the hide volume we're editing
					_indexOfVolumeInLiveMode = -1;
				}
				if (_indexOfVolumeInLiveMode == _hideVolumes.Length - 1)
				{
					// Hide volume being edited is going to get rug swapped, so fix the index
					_indexOfVolumeInLiveMode = index;
				}
				_hideVolumes.RemoveAtSwapBack(index);
				// Nothing moved when the removed volume was the last one, because then index
				// equals the new length.
				if (_hideVolumes.Length != 0 && index != _hideVolumes.Length)
				{
					var lastHideVolume = _hideVolumes[index];
					_hideVolumesMap[lastHideVolume.Id] = index;
				}

				_hideVolumesMap.Remove(id);
				_hideVolumePresentation?.OnHideVolumeRemoved(volume);
				RemoveHideVolumeFromZones(ref volume);
				ApplyAllHideVolumesWithinBoundsToCreatures(volume.Bounds);
			}

			SyncworthyGameEventsCounter++;

			return ApplyResult.Ok;
		}

		/// <summary>
		/// Only loaded zones whose bounds meet the volume are updated, and zones are marked only
		/// when the zone reports a change and markModified is set.
		/// </summary>
		private void SetHideVolumeOnZones(in HideVolume volume, in bool forceDirty, in bool markModified)
		{
			var zones = _zones.List;
			var count = zones.Count;
			for (var i=0; i<count; i++)
			{
				var zone = zones[i];
				if (zone.Bounds.Intersects(volume.Bounds) && zone.SetHideVolume(volume, forceDirty))
				{
					if (markModified)
					{
						ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, ChangeKind.Additive);
					}
				}
			}
		}

		/// <summary>
		/// Used with the union of old and new bounds, so zones the volume has just left are also
		/// updated.
		/// </summary>
		private void SetOrRemoveHideVolumeOnZones(ref HideVolume volume, in Bounds updateBounds)
		{
			var zones = _zones.List;
			var count = zones.Count;
			for (var i=0; i<count; i++)
			{
				var zone = zones[i];
				if (zone.Bounds.Intersects(updateBounds) && zone.SetOrRemoveHideVolume(ref volume))
				{
					ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, ChangeKind.Additive);
				}
			}
		}

		private void RemoveHideVolumeFromZones(ref HideVolume volume)
		{
			var zones = _zones.List;
			var count = zones.Count;
			for (var i=0; i<count; i++)
			{
				var zone = zones[i];
				if (zone.Bounds.Intersects(volume.Bounds) && zone.RemoveHideVolume(ref volume))
				{
					ModificationTracker.MarkAreaModifiedOrEnqueueIfNotLoaded(zone, ChangeKind.Additive);
				}
			}
		}

		/// <summary>
		/// Incoming volumes with a lower version than the stored one are skipped and reported as
		/// stale; equal or higher versions replace the stored copy. The returned handle is a
		/// default one with no pending work.
		/// </summary>
		public (JobHandle, bool staleVersionFound) AddAndPresentHideVolumes(NativeArray<HideVolume> hideVolumes, bool forceDirty, bool markModified)
		{
			var staleVersion = false;
			foreach (var hideVolume in hideVolumes)
			{
				if (_hideVolumesMap.TryGetValue(hideVolume.Id, out var idx))
				{
					if (_hideVolumes[idx].Version > hideVolume.Version)
					{
						staleVersion = true;
						continue;
					}
					_hideVolumes[idx] = hideVolume;
					SetHideVolumeOnZones(hideVolume, forceDirty, markModified);
					ApplyAllHideVolumesWithinBoundsToCreatures(hideVolume.Bounds);
					_hideVolumePresentation?.OnHideVolumeStateChanged(hideVolume);
				}
				else
				{
					_hideVolumesMap.Add(hideVolume.Id, _hideVolumes.Length);
					var copy = hideVolume;
					_hideVolumes.Add(in copy);
					SetHideVolumeOnZones(hideVolume, forceDirty, markModified);
					ApplyAllHideVolumesWithinBoundsToCreatures(hideVolume.Bounds);
					_hideVolumePresentation?.OnHideVolumeAdded(hideVolume);
				}

				
			}
			return (new JobHandle(), staleVersion);
		}

		/// <summary>
		/// Only active volumes that intersect the bounds are collected.
		/// </summary>
		private void AddEnabledHideVolumesInRegionToList(NativeList<HideVolume> volumes, Bounds bounds) {
			foreach (var volume in _hideVolumes) {
				if (volume.IsActive && bounds.Intersects(volume.Bounds)) {
					var copy = volume;
					volumes.Add(in copy);
				}
			}
		}

		private void AddEnabledHideVolumesContainingPointToList(NativeList<HideVolume> volumes, float3 pos)
		{
			AddEnabledHideVolumesContainingPointToList(_hideVolumes, volumes, pos);	
		}
		
		private static void AddEnabledHideVolumesContainingPointToList(NativeList<HideVolume> srcHideVolumes, NativeList<HideVolume> dstHideVolumes, float3 pos)
		{
			var count = srcHideVolumes.Length;
			for (var i=0; i<count; i++)
			{
				ref readonly var volume = ref srcHideVolumes.ElementReadOnlyRef(i);
				if (volume.IsActive && volume.Bounds.Contains(pos))
				{
					dstHideVolumes.Add(in volume);
				}
			}
		}

		private void ApplyAllHideVolumesWithinBoundsToCreatures(Bounds bounds)
		{
			using var hideVolumes = new NativeList<HideVolume>(10, Allocator.Temp);
			AddEnabledHideVolumesInRegionToList(hideVolumes, bounds);
			_creaturePresentation?.ApplyAllHideVolumesWithinBoundsToCreatures(bounds, hideVolumes);
		}

		/// <summary>
		/// Returns 1 when any active volume in the given list contains the position and 0
		/// otherwise.
		/// </summary>
		public static byte GetHideStateForItemAtPositionInGivenVolumes(NativeList<HideVolume> hideVolumes, float3 pos)
		{
			using var hideVolumesContainingPos = new NativeList<HideVolume>(10, Allocator.Temp);
			AddEnabledHideVolumesContainingPointToList(hideVolumes, hideVolumesContainingPos, pos);
			return GetHideStateForItemAtPosition(hideVolumesContainingPos, pos);
		}
		
		public byte GetHideStateForItemAtPosition(float3 pos)
		{
			using var hideVolumes = new NativeList<HideVolume>(10, Allocator.Temp);
			AddEnabledHideVolumesContainingPointToList(hideVolumes, pos);
			return GetHideStateForItemAtPosition(hideVolumes, pos);
		}
		
		private static byte GetHideStateForItemAtPosition(NativeList<HideVolume> volumes, float3 pos)
		{
			var count = volumes.Length;
			for (var i=0; i<count; i++)
			{
				var volume = volumes[i];
				if (volume.Bounds.Contains(pos))
				{
					return 1;
				}
			}
			return 0;
		}
		
		/// <summary>
		/// A volume already in live edit is first sent back through a state op. Live edits then
		/// change the stored volume in place without queueing ops, until ReturnLiveHideVolume sends
		/// the result.
		/// </summary>
		public bool PutHideVolumeInLiveEditMode(NGuid volumeId)
		{
			if (_indexOfVolumeInLiveMode != -1)
			{
				ReturnLiveHideVolume();
			}

			if (_hideVolumesMap.TryGetValue(volumeId, out var index))
			{
				_indexOfVolumeInLiveMode = index;
				return true;
			}

			return false;
		}

		public bool UpdateBoundsOfHideVolumeInLiveEditMode(Bounds newBounds)
		{
			if (_indexOfVolumeInLiveMode == -1)
			{
				return false;
			}

			// A ref into the list, so the new bounds are written straight into the stored volume.
			ref var volume = ref _hideVolumes.ElementRef(_indexOfVolumeInLiveMode);
			var currentBounds = volume.Bounds;
			if (newBounds != volume.Bounds)
			{
				// The update covers the union of old and new bounds so zones the volume no longer
				// covers are cleared.
				var updateBounds = currentBounds;
				updateBounds.Encapsulate(newBounds);
				volume.Bounds = newBounds;
				SetOrRemoveHideVolumeOnZones(ref volume, updateBounds);
				ApplyAllHideVolumesWithinBoundsToCreatures(updateBounds);
			}
			return true;
		}
		
		public bool ReturnLiveHideVolume()
		{
			if (_indexOfVolumeInLiveMode == -1)
			{
				return false;
			}

			// Queues the edited volume with its version raised, which sends the live changes to
			// every client.
			SetHideVolumeState(_hideVolumes[_indexOfVolumeInLiveMode]);
			_indexOfVolumeInLiveMode = -1;

			return true;
		}

		#endregion
		
		/// <summary>
		/// Builds a version 5 board from a version 4 one. Zones are rebuilt with upgraded state
		/// machines and an id generator seeded from the old one, and their inactive placeables and
		/// layouts are copied. Hide volumes start at version 1. GM blocks are converted, while
		/// markers are returned separately. The old board is disposed at the end, so none of its
		/// data may be used afterwards.
		/// </summary>
		public static (Board board, byte matColorIndex, AtmosphereData atmosphereData, float north, WaterState waterState, List<LegacyDataModel.V4.MarkerBlock> markers) UpgradeFrom(LegacyDataModel.V4.Board oldBoard, ICreaturePresentation creaturePresentation, IHideVolumePresentation hideVolumePresentation, IGmBlockPresentation gmBlockPresentation, ITimeProvider timeProvider, IBoardModificationTracker boardModificationTracker, int activeHistoryLength)
		{
			Debug.LogWarning("UPGRADING BOARD FORMAT VERSION FROM 4 TO 5");
			var board = new Board(creaturePresentation, hideVolumePresentation, gmBlockPresentation, timeProvider, boardModificationTracker, activeHistoryLength);
			var zones = oldBoard.Zones.List;
			{
				var zoneCount = zones.Count;
				for (var i = 0; i < zoneCount; i++)
				{
					var zone = zones[i];
					var stateMachineManager = StateMachineManager.UpgradeFrom(zone.StateMachineManagerOrNull);
					var idGenerator = new NativeIdGeneratorInt64(zone.LayoutIdGenerator.GenId(), Allocator.Persistent);
					var newZone = new Zone(board, zone.Coord, idGenerator, stateMachineManager);
					board.GetSector(newZone.SubBoardSectorId, MAX_PLAYER_COUNT).RegisterZone(newZone);
					var inactiveData = newZone.InactiveSet;
					var oldData = zone.InactiveSet;
					board._zones.Add(newZone.Code, newZone);
					// Reinterpret copies the old elements as the new types byte for byte, which
					// relies on both types having the same size and layout.
					inactiveData.Placeables.AddRange(oldData.Placeables.FullAsArray().Reinterpret<Placeable>());
					inactiveData.Layouts.AddRange(oldData.Layouts.AsArray().Reinterpret<PlaceableLayout>());
				}
			}

			{
				var hideVolumesCount = oldBoard.HideVolumes.Length;
				for (var i=0; i<hideVolumesCount; i++)
				{
					ref readonly var volume = ref oldBoard.HideVolumes.ElementReadOnlyRef(i);
					var conv = new HideVolume(volume.Id, volume.Bounds, volume.State, 1);
					// Old volumes that fail this check are skipped without any record.
					if (HideVolume.HideVolumeLooksWrong(conv))
					{
						continue;
					}
					board._hideVolumesMap.Add(conv.Id, board._hideVolumes.Length);
					board._hideVolumes.Add(conv);
					board.SetHideVolumeOnZones(in conv, false, false);
				}
			}

			var atmosphereData = ConvertAtmosphereData(oldBoard.Atmosphere);
			var matColorIndex = oldBoard.BoardMatColorIndex;
			var markers = new List<LegacyDataModel.V4.MarkerBlock>();
			
			foreach (var (id, oldGmBlock) in oldBoard.GmBlocks)
			{
				var zone = board.GetZone(BoardMath.PosToZoneCoord(oldGmBlock.GetPosition()));
				if (oldGmBlock is LegacyDataModel.V4.MarkerBlock marker)
				{
					markers.Add(marker);
				}
				// Every old block's id is registered with its zone, markers included, even though
				// markers are never added to _gmBlocks.
				zone.RegisterGmBlock(id);
				if (TryConvertGmBlock(oldGmBlock, out var block))
				{
					board._gmBlocks.Add(id, block);
				}
			}

			var north = oldBoard.North;
			var oldWaterState = oldBoard.WaterState;
			var waterState = new WaterState(oldWaterState.WaterKind, oldWaterState.WaterDepth, oldWaterState.WaterFogFactor);

			oldBoard.Dispose();

			return (board, matColorIndex, atmosphereData, north, waterState, markers);
		}

		/// <summary>
		/// Markers give false and are not converted; any block type not listed throws.
		/// </summary>
		private static bool TryConvertGmBlock(LegacyDataModel.V4.GmBlock srcGmBlock, out GmBlock gmBlock)
		{
			switch (srcGmBlock)
			{
				case LegacyDataModel.V4.AtmosphereBlock atmos:
					gmBlock = ConvertAtmosphereBlock(atmos);
					return true;
				case LegacyDataModel.V4.MarkerBlock _:
					gmBlock = null;
					return false;
				case LegacyDataModel.V4.TextBlock text:
					gmBlock = new TextBlock
					{
						Id = text.Id,
						Position = text.Position,
						Text = text.Text
					};
					return true;
				case LegacyDataModel.V4.CinematicBlock cinematic:
					var cutsceneData = new List<CutsceneData>();
					for (var i=0; i<cinematic.Cutscenes.Count; i++)
					{
						var oldCutsceneData = cinematic.Cutscenes[i];
						cutsceneData.Add(new CutsceneData(oldCutsceneData.Guid,
							oldCutsceneData.Position, oldCutsceneData.TiltEuler, oldCutsceneData.RotationEuler,
							oldCutsceneData.Zoom, oldCutsceneData.HidePlaneHeight));
					}
					gmBlock = new CinematicBlock
					{
						Id = cinematic.Id,
						Position = cinematic.Position,
						Cutscenes = cutsceneData
					};
					return true;
			}
			 

			throw new Exception("Unknown block type " + srcGmBlock);
		}

		private static AtmosphereBlock ConvertAtmosphereBlock(LegacyDataModel.V4.AtmosphereBlock oldAtmosBlock)
			=> new()
			{
				Id = oldAtmosBlock.Id,
				Position = oldAtmosBlock.Position,
				Content = oldAtmosBlock.Content,
				Data = ConvertAtmosphereData(oldAtmosBlock.Data)
			};

		private static AtmosphereData ConvertAtmosphereData(LegacyDataModel.V4.AtmosphereData oldAtmosData) 
			=> new()
			{
				music = oldAtmosData.music,
				musicVolume = oldAtmosData.musicVolume,
				ambientMusic = oldAtmosData.ambientMusic,
				ambientVolume = oldAtmosData.ambientVolume,
				dayCycle = oldAtmosData.dayCycle,
				timeOfDay = oldAtmosData.timeOfDay,
				sunDirection = oldAtmosData.sunDirection,
				posteffect = oldAtmosData.posteffect,
				postEffectAmount = oldAtmosData.postEffectAmount,
				fogMultiplier = oldAtmosData.fogMultiplier,
				waterKind = oldAtmosData.waterKind,
				waterDepth = oldAtmosData.waterDepth,
				waterFogFactor = oldAtmosData.waterFogFactor,
				exposure = oldAtmosData.exposure
			};

		#region Serialization

		/// <summary>
		/// Serializes every sector; the persistent buffer it returns belongs to the caller.
		/// </summary>
		public NativeList<byte> SerializeForTestingSync()
		{
			using var sectorKeys	 = _sectorLookup.GetKeyArray(Allocator.TempJob);
			var writer = new Writer(new NativeList<byte>(SLAB_CHUNK_BYTE_SIZE, Allocator.Persistent));
			SerializeForSync(writer, sectorKeys);
			return writer.GetInternalData();
		}

		/// <summary>
		/// Layout: header, then a ushort sector count reserved first and filled in at the end with
		/// the number of sectors actually found. Requested ids missing from the board are skipped.
		/// Each sector writes a ushort zone count and its zones, but not its own id. Histories and
		/// then clipboards follow as a byte count and index-value pairs, null entries skipped.
		/// Convert.ToUInt16 throws above 65535 sectors or zones.
		/// </summary>
		public void SerializeForSync(Writer writer, NativeArray<SubBoardSectorId> sectorsToSync)
		{
			SerializeBoardSyncHeaderAndAppend(writer, _mostRecentGlobalId, _activeHistoryLength, VERSION);

			var sectorToSyncCount = Convert.ToUInt16(sectorsToSync.Length);
			var actualSectorCount = writer.ReserveSpaceForUnmanaged<ushort>();
			ushort sectorsSynced = 0;

			for (var i = 0; i < sectorToSyncCount; i++)
			{
				var sectorId = sectorsToSync[i];
				if (TryGetSector(sectorId, out var sector))
				{
					var zones = sector.Zones;
					var zoneCount = Convert.ToUInt16(zones.Count);
					writer.Write(zoneCount);
					for (var j=0; j<zoneCount; j++)
					{
						zones[j].SerializeForSync(writer);
					}

					sectorsSynced += 1;
				}
			}
			actualSectorCount.SetValue(sectorsSynced);

			writer.Write((byte)ClientHistories.CountNonNull());
			var range = ClientHistories.Length;
			for (byte i=0; i<range; i++)
			{
				var history = ClientHistories[i];
				if (history != null)
				{
					writer.Write(i);
					history.SerializeAndAppend(writer);
				}
			}

			writer.Write((byte)ClientClipboards.CountNonNull());
			range = ClientClipboards.Length;
			for (byte i=0; i<range; i++)
			{
				var clipboard = ClientClipboards[i];
				if (clipboard != null)
				{
					writer.Write(i);
					clipboard.SerializeAndAppend(writer);
				}
			}
		}

		/// <summary>
		/// On success the test presentation is attached through Initialize.
		/// </summary>
		public static SyncDeserializeResult DeserializeForTestingSync(Reader reader, TestBoardPresentation presentation, out Board board)
		{
			var result = DeserializeForSync(reader, null,null, null,null,new DummyBoardModificationTracker(), out board);
			if (result == SyncDeserializeResult.Success)
			{
				board.Initialize(presentation);
			}
			return result;
		}

		/// <summary>
		/// Reads the layout SerializeForSync writes, in the same order. Data shorter than 8 bytes
		/// is only logged, and parsing continues. A header failure returns with board null. Zones
		/// are read sector by sector, and the jobs they start are collected and completed before
		/// Success is returned; the handle list is disposed even when reading throws.
		/// </summary>
		public static SyncDeserializeResult DeserializeForSync(Reader reader, ICreaturePresentation creaturePresentation, IHideVolumePresentation hideVolumePresentation, IGmBlockPresentation gmBlockPresentation, ITimeProvider timeProvider, IBoardModificationTracker boardModificationTracker, out Board board)
		{
			if (reader.Length < 8)
			{
				UnityEngine.Debug.LogError("board data size is " + reader.Length + ", something has gone wrong");
			}
			board = null;
			var handshakeResult = DeserializeBoardSyncHeaderAndAdvance(
				reader,out _,  out var mostRecentGlobalId, out var activeHistoryLength);
			if (handshakeResult != SyncDeserializeResult.Success)
			{
				return handshakeResult;
			}
			board = new Board(creaturePresentation, hideVolumePresentation, gmBlockPresentation, timeProvider, boardModificationTracker, activeHistoryLength)
			{
				_mostRecentGlobalId = mostRecentGlobalId
			};

			var dependents = new NativeList<JobHandle>(MAX_PLAYER_COUNT, Allocator.TempJob);
			try
			{
				reader.Read(out ushort sectorCount);
				for (var i = 0; i < sectorCount; i++)
				{
					reader.Read(out ushort zoneCount);
					for (var j = 0; j < zoneCount; j++)
					{
						Zone.DeserializeForSync(dependents, board, board._zones, reader);
					}
				}

				reader.Read(out byte historyCount);
				for (var i = 0; i < historyCount; i++)
				{
					reader.Read(out byte index);
					DataModel.ClientHistory.DeserializeAndAdvance(board, reader, out var history);
					board.ClientHistories[index] = history;
				}

				reader.Read(out byte clipboardCount);
				for (var i = 0; i < clipboardCount; i++)
				{
					reader.Read(out byte index);
					DataModel.ClientClipboard.DeserializeAndAdvance(board, reader, out var client);
					board.ClientClipboards[index] = client;
				}

				JobHandle.CompleteAll(dependents);
				return SyncDeserializeResult.Success;
			}
			finally
			{
				dependents.Dispose();
			}
		}

		/// <summary>
		/// Writes magic, version, global id and history length;
		/// DeserializeBoardSyncHeaderAndAdvance reads them back in that order.
		/// </summary>
		private static void SerializeBoardSyncHeaderAndAppend(Writer writer, ulong mostRecentGlobalId, int activeHistoryLength, uint version)
		{
			writer.Write(MAGIC_HEX);
			writer.Write(version);
			writer.Write(mostRecentGlobalId);
			writer.Write(activeHistoryLength);
		}

		private static SyncDeserializeResult DeserializeBoardSyncHeaderAndAdvance(Reader reader, out uint version,
			out ulong mostRecentGlobalId, out int activeHistoryLength)
		{
			reader.Read(out uint magic);
			// A wrong magic value fails the hard assert before anything else is read.
			BDebug.AssertHard(magic == MAGIC_HEX, "Invalid format check-code {0}", magic);
			reader.Read(out version);
			// Only the exact current version is accepted; on failure the remaining header fields
			// are not read and come back as defaults.
			if (version > VERSION) {
				mostRecentGlobalId = default;
				activeHistoryLength = default;
				return SyncDeserializeResult.NewerVersionError;
			}
			if (version < VERSION) {
				mostRecentGlobalId = default;
				activeHistoryLength = default;
				return SyncDeserializeResult.OlderVersionError;
			}
			reader.Read(out mostRecentGlobalId);
			reader.Read(out activeHistoryLength);
			return SyncDeserializeResult.Success;
		}

		#endregion

		#region Script Related

		/// <summary>
		/// Queues one op per outbound message, keeping their order.
		/// </summary>
		public void SendMail(NativeArray<OutboundStateMessage> messages)
		{
			var range = messages.Length;
			for (var i = 0; i < range; i++)
			{
				var message = new ScriptStateOp(messages[i]);
				_localOps.Push(this, _localClient, PayloadKind.ScriptState, message);
			}
		}
		public ApplyResult ApplyOp(MessageInfo info, ClientGuid hostId, ScriptStateOp op)
		{
			var zoneCoord = op.Message.QualifiedScriptId.ZoneCoord;

			// The tracker decides whether the message's zone is loaded; the zone is created if it
			// does not exist yet.
			if (!ModificationTracker.OnMessage(zoneCoord, op.Message))
			{
				return ApplyResult.AreaNotLoaded;
			}
			var zone = GetZone(zoneCoord);
			zone.ReceiveMessage(in op.Message, op.ResetLocalTime);

			return ApplyResult.Ok;
		}

		/// <summary>
		/// Delivered to the zone at once, not through the op queue, creating the zone if needed.
		/// </summary>
		public void SendScriptMessage(short3 zoneCoord, LocalMessageToScript message)
		{
			var zone = GetZone(zoneCoord);
			zone.SendScriptMessage(ref message);
			SyncworthyGameEventsCounter++;
		}

		/// <summary>
		/// Static, so it is shared by every Board instance; each Materialize clears and refills it
		/// before use.
		/// </summary>
		private static readonly List<Zone> _dirtyZones = new List<Zone>(30);

		private readonly List<Zone> _enqueuedForScriptUpdate = new List<Zone>();

		private NativeList<HideVolume> _hideVolumes;
		/// <summary>
		/// Maps HideVolume ids to the position in _hideVolumes
		/// </summary>
		private NativeHashMap<NGuid, int> _hideVolumesMap;
		private NativeHashSet<NGuid> _deletedHideVolumes;
		/// <summary>
		/// -1 means no hide volume is in live edit mode.
		/// </summary>
		private int _indexOfVolumeInLiveMode = -1;

		/// <summary>
		/// GM blocks by id; zones keep only the ids, registered through RegisterGmBlock.
		/// </summary>
		private readonly Dictionary<NGuid, GmBlock> _gmBlocks = new Dictionary<NGuid, GmBlock>(10);

		/// <summary>
		/// Every ApplyOp that changes or reads an area first asks this tracker whether the area is
		/// loaded, returning AreaNotLoaded when it is not.
		/// </summary>
		public readonly IBoardModificationTracker ModificationTracker;
		private JobHandle _lastWriteJob = new JobHandle();
		private JobHandle _lastJob = new JobHandle();

		#endregion
	}
}
