using Bounce.Sectors;
using System;
using System.Collections.Generic;
using static BrSerialize;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using Bounce.Singletons;
using Bounce.ManagedCollections;
using DataModel;
using JetBrains.Annotations;
using NetMiniZ;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using static Unity.Mathematics.math;
using Board = DataModel.Board;
using float3 = Unity.Mathematics.float3;
using Random = UnityEngine.Random;
using byte3 = Bounce.Mathematics.byte3;
using Spaghet.Runtime;

[Unity.Burst.BurstCompile]
public class BoardSyncManager : PhotonSimpleSingletonBehaviour<BoardSyncManager>, IBoardModificationTracker
{
	/// <summary>
	/// 512 KiB starting capacity for the uncompressed sync buffer.
	/// </summary>
	private const int DEFAULT_STARTING_SYNC_BUFFER_SIZE = 524288; // 512kb

	/// <summary>
	/// Seconds between periodic upload checks.
	/// </summary>
	private const float CHECK_FOR_SECTOR_CHANGES_FREQ = 30;
	private const float GM_SYNC_REQUEST_TIMEOUT = 8f; // Response to initial request
	private const float GM_SYNC_PUSH_TIMEOUT = 20f; // Extra timeout we add everytime we get a response

	private static int _requestId = 1;
	/// <summary>
	/// Static, so it is kept across instance recreation; cleared only in Clear.
	/// </summary>
	private static readonly SubkeyScanSet<ClientGuid> _clientsThatHavePreviouslyChangedTheBoard = new SubkeyScanSet<ClientGuid>(64);
	private static readonly List<GmSyncRequest> _gmSyncRequests = new List<GmSyncRequest>();

	// Script state changes are cached so that we know what changes to apply when we successfully upload a
	// new sector.
	private static readonly Dictionary<SubBoardSectorId, NativeHashMap<QualifiedScriptId, StateMessage>> _scriptStateChangesSinceLastFullPersist = new Dictionary<SubBoardSectorId, NativeHashMap<QualifiedScriptId, StateMessage>>(8);
	
	private readonly BrSerialize.Reader _reader = new BrSerialize.Reader();

	private NativeHashMap<SubBoardId, SectorsMask> _perSubBoardMasksIndicatingWhatSectorsExistOnBackend;
	private NativeHashMap<SubBoardId, SectorsMask> _perSubBoardMasksIndicatingWhichSectorsAreLoaded;
	private NativeHashMap<SubBoardId, SectorsMask> _perSubBoardMasksIndicatingWhichSectorsHaveFailedToLoad;
	private NativeHashMap<SubBoardSectorId, SectorLoadFailureReason> _idsOfSectorsWhichHaveFailedToLoad;
	private NativeHashMap<SubBoardId, SectorsMask> _perSubBoardMasksOfSectorsWithChangesThisSession;
	private NativeHashMap<SubBoardId, SectorsMask> _perSubBoardMasksOfSectorsWithUnclaimedPlaceableChanges;
	private NativeHashMap<SubBoardId, SectorsMask> _perSubBoardMasksOfSectorsWithUnclaimedOtherChanges;

	private static ExternalSyncManager _externalSyncManager;
	public static ExternalSyncManager ExternalSyncManager => _externalSyncManager;

	private static readonly Bounce.ManagedCollections.BList<SubBoardSectorId> _tmpChangedSectors = new Bounce.ManagedCollections.BList<SubBoardSectorId>(16);

	public static event Action<bool> OnRequiresSyncStatusChanged;

	private static readonly object _onSetupExternalSyncProvidersLock = new object();
	public static event Action<ExternalSyncManager> OnSetupExternalSyncProviders
	{
		add
		{
			lock (_onSetupExternalSyncProvidersLock)
			{
				// Providers must subscribe before RegisterBoard locks the manager.
				_externalSyncManager?.AssertIsNotLocked("Bug: ExternalSyncManager was already locked");
				_onSetupExternalSyncProviders += value;
			}
		}
		remove
		{
			lock (_onSetupExternalSyncProvidersLock)
			{
				_onSetupExternalSyncProviders -= value;
			}
		}
	}
	private static event Action<ExternalSyncManager> _onSetupExternalSyncProviders;
	
	protected override void OnInstanceSetup()
	{
		_perSubBoardMasksIndicatingWhatSectorsExistOnBackend = new NativeHashMap<SubBoardId, SectorsMask>(32, Allocator.Persistent);
		_perSubBoardMasksIndicatingWhichSectorsAreLoaded = new NativeHashMap<SubBoardId, SectorsMask>(32, Allocator.Persistent);
		_perSubBoardMasksOfSectorsWithUnclaimedPlaceableChanges = new NativeHashMap<SubBoardId, SectorsMask>(8, Allocator.Persistent);
		_perSubBoardMasksOfSectorsWithUnclaimedOtherChanges = new NativeHashMap<SubBoardId, SectorsMask>(8, Allocator.Persistent);
		_perSubBoardMasksOfSectorsWithChangesThisSession = new NativeHashMap<SubBoardId, SectorsMask>(32, Allocator.Persistent);
		_perSubBoardMasksIndicatingWhichSectorsHaveFailedToLoad = new NativeHashMap<SubBoardId, SectorsMask>(10, Allocator.Persistent);
		_idsOfSectorsWhichHaveFailedToLoad = new NativeHashMap<SubBoardSectorId, SectorLoadFailureReason>(10, Allocator.Persistent);
		
		// Removing first keeps the handler attached once if setup runs again.
		BoardSessionManager.OnCurrentBoardChanged -= OnCurrentBoardChanged;
		BoardSessionManager.OnCurrentBoardChanged += OnCurrentBoardChanged;
	}

	protected override void OnInstanceDestroy()
	{
		// Clears all provider subscriptions, so they must subscribe again after a new instance is
		// set up.
		_onSetupExternalSyncProviders = null;
		
		BoardSessionManager.OnCurrentBoardChanged -= OnCurrentBoardChanged;
		
		_perSubBoardMasksIndicatingWhatSectorsExistOnBackend.Dispose();
		_perSubBoardMasksIndicatingWhichSectorsAreLoaded.Dispose();
		_perSubBoardMasksOfSectorsWithUnclaimedPlaceableChanges.Dispose();
		_perSubBoardMasksOfSectorsWithUnclaimedOtherChanges.Dispose();
		_perSubBoardMasksOfSectorsWithChangesThisSession.Dispose();
		_perSubBoardMasksIndicatingWhichSectorsHaveFailedToLoad.Dispose();
		_idsOfSectorsWhichHaveFailedToLoad.Dispose();
		
		DisposeStateChangesDict();
	}

	private static void DisposeStateChangesDict()
	{
		foreach (var (_, stateChanges) in _scriptStateChangesSinceLastFullPersist)
			stateChanges.Dispose();
		_scriptStateChangesSinceLastFullPersist.Clear();
	}

	private void OnCurrentBoardChanged()
	{
		if (BoardSessionManager.Board == null)
		{
			// Leaving the board resets all tracking, and the sync status is recomputed after the
			// reset.
			_externalSyncManager = null;
			Clear();
		}
	}

	private void Clear()
	{
		_perSubBoardMasksIndicatingWhatSectorsExistOnBackend.Clear();
		_perSubBoardMasksIndicatingWhichSectorsAreLoaded.Clear();
		_perSubBoardMasksOfSectorsWithUnclaimedPlaceableChanges.Clear();
		_perSubBoardMasksOfSectorsWithUnclaimedOtherChanges.Clear();
		_perSubBoardMasksOfSectorsWithChangesThisSession.Clear();
		_perSubBoardMasksIndicatingWhichSectorsHaveFailedToLoad.Clear();
		_idsOfSectorsWhichHaveFailedToLoad.Clear();
		_clientsThatHavePreviouslyChangedTheBoard.Clear();
		DisposeStateChangesDict();
		UpdateAndNotifyIfNeedsSyncing();
	}
	
	public static void ClearBoardStateForLeavingRoom()
	{
		// Only the script state cache is freed here; the sector masks stay until the board becomes
		// null.
		DisposeStateChangesDict();
	}

	public static void RegisterBoard(Board board)
	{
		_externalSyncManager = ExternalSyncManager.RegisterProvidersAndCreateLocked(board, _onSetupExternalSyncProviders);
		
		PhotonSimpleSingletonBehaviour<DumbHostLink>.Instance.RegisterReceiver(board);
	}

	private void Update()
	{
		if (Time.time > _nextTimeToCheckForSectorChanges)
		{
			_nextTimeToCheckForSectorChanges = Time.time + CHECK_FOR_SECTOR_CHANGES_FREQ;
			EnqueueUploadsOfChanges();
		}
		
		var isSyncing = SectorUploadManager.HasOngoingUploads || CreatureUploadManager.IsSyncing;
		if (isSyncing != _lastIsSyncing)
		{
			_lastIsSyncing = isSyncing;
			if (isSyncing)
				LoadingOverlayManager.ShowSyncIcon("Syncing");
			else
				LoadingOverlayManager.HideSyncIcon();

			UpdateAndNotifyIfNeedsSyncing();
		}

		UpdateSyncRequestTimeouts();
	}

	private void UpdateAndNotifyIfNeedsSyncing()
	{
		// True while anything is unclaimed or an upload is running; listeners are invoked only
		// when this value flips.
		bool needsSyncingOrIsSyncing = !_perSubBoardMasksOfSectorsWithUnclaimedOtherChanges.IsEmpty || !_perSubBoardMasksOfSectorsWithUnclaimedPlaceableChanges.IsEmpty || _lastIsSyncing;
		if (needsSyncingOrIsSyncing != _lastNeedsSyncingOrIsSyncing)
		{
			_lastNeedsSyncingOrIsSyncing = needsSyncingOrIsSyncing;
			OnRequiresSyncStatusChanged?.Invoke(needsSyncingOrIsSyncing);
		}
	}

	private static bool _lastIsSyncing = false;
	private static bool _lastNeedsSyncingOrIsSyncing = false;

	private void EnqueueUploadsOfChanges()
	{
		var boardInfo = BoardSessionManager.CurrentBoardInfo;
		// Only the principle GM uploads; other clients keep their queued changes, which still
		// count toward needing sync.
		if (BoardSessionManager.Board == null || !BoardSessionManager.OurClientIsPrincipleGm)
		{
			return;
		}

		if (!_perSubBoardMasksOfSectorsWithUnclaimedPlaceableChanges.IsEmpty)
		{
			_tmpChangedSectors.Clear();
			// The full persist runs first, because claiming it also strips those sectors from the
			// additive queue, so no sector is uploaded both ways.
			ClaimModifiedSectorInfoForFullPersist(_tmpChangedSectors);
			if (_tmpChangedSectors.Length != 0)
				SectorUploadManager.Enqueue(boardInfo, _tmpChangedSectors, null, null, true);
		}
		if (!_perSubBoardMasksOfSectorsWithUnclaimedOtherChanges.IsEmpty)
		{
			_tmpChangedSectors.Clear();
			ClaimModifiedSectorInfoForAdditivePersist(_tmpChangedSectors);
			SectorUploadManager.Enqueue(boardInfo, _tmpChangedSectors, null, null, false);
		}
	}

	public static void ForceEnqueueAllBoardChanges()
	{
		if (HasInstance)
			Instance.EnqueueUploadsOfChanges();
	}
	
	public static string GetBoardPersistDir(BoardInfo boardInfo)
	{
		return System.IO.Path.Combine(Application.persistentDataPath, "Persistence", boardInfo.CampaignId.ToString(), boardInfo.Id.ToString());
	}

	private static float _nextTimeToCheckForSectorChanges;

	#region Swapping boards

	/// <summary>
	/// Tell all Clients (including ourselves) that we are intending to modify the current board in some way.  This
	/// doesn't actually have to mean we've modified anything, just that we might do so.  This message is buffered, so
	/// clients who join the board after this message also receive it.
	/// </summary>
	public static void AnnounceFirstBoardChange()
	{
		// Buffered on the server, so clients that join later still learn who has changed the
		// board.
		Instance.photonView.RPC(nameof(RPC_AnnounceFirstBoardChange), PhotonTargets.AllBufferedViaServer);
	}

	/// <summary>
	/// This message is read and applied to new clients who join the board after the GM has announced it's first change
	/// </summary>
	[PunRPC]
	private void RPC_AnnounceFirstBoardChange(PhotonMessageInfo info)
	{
		if (DevSettings.NoisyStateMachines)
			Debug.Log("BoardSessionManager: received buffered rpc of first change by" + info.sender.ID + "\nIsMe=" + info.sender.IsLocal);
		
		var (clientGuid, _) = PhotonConnectionManager.PhotonUserIdStringToIds(info.sender.UserId);
		// Only the client guid is kept, and the set drops repeats, so announcing twice has no
		// effect.
		_clientsThatHavePreviouslyChangedTheBoard.Add(clientGuid);
	}
	#endregion

	#region Change tracking

	/// <summary>
	/// Will mark the area as having changed.
	/// If the zone is not loaded, it is requested from the backend instead.
	/// If the zone is loaded, it will be marked as having changed immediately.
	/// </summary>
	public bool MarkAreaModifiedOrEnqueueIfNotLoaded(Zone zone, Board.ChangeKind changeKind) =>
		MarkAreaModifiedOrEnqueueIfNotLoaded(zone.SubBoardId, zone.SectorId, changeKind);

	/// <summary>
	/// Will mark the area as having changed.
	/// If the zone is not loaded, it is requested from the backend instead.
	/// If the zone is loaded, it will be marked as having changed immediately.
	/// </summary>
	public bool MarkAreaModifiedOrEnqueueIfNotLoaded(short3 zoneCode, Board.ChangeKind changeKind)
	{
		BoardMath.BaseBoardZoneCoordToInfo(zoneCode, out var subBoardId, out var sectorId, out var _);
		return MarkAreaModifiedOrEnqueueIfNotLoaded(subBoardId, sectorId, changeKind);
	}
	
	/// <summary>
	/// Will mark the area as having changed.
	/// If the zone is not loaded, it is requested from the backend instead.
	/// If the zone is loaded, it will be marked as having changed immediately.
	/// </summary>
	public bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardSectorId id, Board.ChangeKind changeKind)
	{
		var (subBoardId, sectorId) = id;
		return MarkAreaModifiedOrEnqueueIfNotLoaded(subBoardId, sectorId, changeKind);
	}

	/// <summary>
	/// Will mark the area as having changed.
	/// If the zone is not loaded, it is requested from the backend instead.
	/// If the zone is loaded, it will be marked as having changed immediately.
	/// </summary>
	public bool MarkAreaModifiedOrEnqueueIfNotLoaded(short3 minZoneCoord, short3 maxZoneCoord, Board.ChangeKind changeKind)
	{
		BoardMath.BaseBoardZoneCoordToInfo(minZoneCoord, out var minSubBoard, out var minSector, out var _);
		BoardMath.BaseBoardZoneCoordToInfo(maxZoneCoord, out var maxSubBoard, out var maxSector, out var _);
		return MarkAreaModifiedOrEnqueueIfNotLoaded(minSubBoard, minSector, maxSubBoard, maxSector, changeKind);
	}
	
	/// <summary>
	/// Will mark the area as having changed.
	/// If the sectors are not loaded, they are requested from the backend instead.
	/// If the sectors are loaded, they will be marked as having changed immediately.
	/// </summary>
	/// <returns>True if the sectors are loaded, false if they are not.</returns>
	public bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardId subBoardId, SectorId sectorId, Board.ChangeKind changeKind)
	{
		var mask = BoardMath.MakeSectorMaskForSingleSector(sectorId);
		return MarkAreaModifiedOrEnqueueIfNotLoaded(subBoardId, mask, changeKind);
	}
	
	/// <summary>
	/// Will mark the area as having changed.
	/// If the sectors are not loaded, they are requested from the backend instead.
	/// If the sectors are loaded, they will be marked as having changed immediately.
	/// </summary>
	/// <returns>True if the sectors are loaded, false if they are not.</returns>
	private bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardId subBoardId, SectorsMask mask, Board.ChangeKind changeKind)
	{
		// The whole mask must already be loaded; if any part is missing, the full mask is
		// requested and nothing is marked.
		if (!IsAreaLoaded(subBoardId, mask))
		{
			SectorDownloadManager.RequestForSectors(subBoardId, mask);
			return false;
		}

		MarkChangedInternal(subBoardId, mask, changeKind);
		return true;
	}

	/// <summary>
	/// Will mark the area as having changed.
	/// If the sectors are not loaded, they are requested from the backend instead.
	/// If the sectors are loaded, they will be marked as having changed immediately.
	/// </summary>
	/// <returns>True if the sectors are loaded, false if they are not.</returns>  
	public bool MarkAreaModifiedOrEnqueueIfNotLoaded(
		SubBoardId minSubBoard,
		SectorId minSector,
		SubBoardId maxSubBoard,
		SectorId maxSector,
		Board.ChangeKind changeKind)
	{
		// Within one sub-board, the intersection of the two masks from MakeSectorMasks gives the
		// sector box from min to max.
		if (minSubBoard == maxSubBoard)
		{
			var (xMask, yMask) = BoardMath.MakeSectorMasks(minSector, maxSector);
			var mask = xMask & yMask;
			return MarkAreaModifiedOrEnqueueIfNotLoaded(minSubBoard, mask, changeKind);
		}

		BoardMath.SectorRegionCoordsAndMasks(
			minSubBoard,
			minSector,
			maxSubBoard,
			maxSector,
			out var minCoordOfSubBoards,
			out var maxCoordOfSubBoards,
			out var xMinMask,
			out var xMaxMask,
			out var yMinMask,
			out var yMaxMask,
			out var zMinMask,
			out var zMaxMask);
		
		// Every sub-board is checked first and marking happens only if all are loaded, so a range
		// is never half marked.
		if (!CheckIfIsAreaLoadedEnqueuingIfNotLoopImpl(
			    minCoordOfSubBoards,
			    maxCoordOfSubBoards,
			    xMinMask,
			    xMaxMask,
			    yMinMask,
			    yMaxMask,
			    zMinMask,
			    zMaxMask))
		{
			return false;
		}

		// Byte counters: a max coordinate of 255 would wrap to 0 and never end the loop.
		for (byte zSubBoard = minCoordOfSubBoards.z; zSubBoard <= maxCoordOfSubBoards.z; zSubBoard++)
		{
			// Only the edge sub-boards on each axis are limited by the min and max masks; inner
			// ones use Full. A single sub-board on an axis uses both masks ANDed.
			var zMask = zSubBoard == minCoordOfSubBoards.z ? zMinMask : SectorsMask.Full;
			if (zSubBoard == maxCoordOfSubBoards.z)
				zMask &= zMaxMask;
			
			for (byte ySubBoard = minCoordOfSubBoards.y; ySubBoard <= maxCoordOfSubBoards.y; ySubBoard++)
			{
				var yMask = ySubBoard == minCoordOfSubBoards.y ? yMinMask : SectorsMask.Full;
				if (ySubBoard == maxCoordOfSubBoards.y)
					yMask &= yMaxMask;
				
				for (byte xSubBoard = minCoordOfSubBoards.x; xSubBoard <= maxCoordOfSubBoards.x; xSubBoard++)
				{
					var xMask = xSubBoard == minCoordOfSubBoards.x ? xMinMask : SectorsMask.Full;
					if (xSubBoard == maxCoordOfSubBoards.x)
						xMask &= xMaxMask;

					var curSubBoard = new SubBoardId(new byte3(xSubBoard, ySubBoard, zSubBoard));
					var mask = xMask & yMask & zMask;
					MarkChangedInternal(curSubBoard, mask, changeKind);
				}
			}
		}

		return true;
	}
	
	private void MarkChangedInternal(SubBoardId subBoardId, SectorsMask mask, Board.ChangeKind changeKind)
	{
		// Don't track changes for sectors which have failed to load
		// We do this because we do not want to alert the user to the fact that they have changes to a sector they're not even sure is loaded
		mask &= ~_perSubBoardMasksIndicatingWhichSectorsHaveFailedToLoad.GetOrDefault(subBoardId);

		// Party changes go to the full-persist queue, Gm changes to the additive one; both also
		// enter the session mask sent to joining clients.
		switch (changeKind)
		{
			case Board.ChangeKind.Party:
				_perSubBoardMasksOfSectorsWithChangesThisSession[subBoardId] = _perSubBoardMasksOfSectorsWithChangesThisSession.GetOrDefault(subBoardId) | mask;
				_perSubBoardMasksOfSectorsWithUnclaimedPlaceableChanges[subBoardId] = _perSubBoardMasksOfSectorsWithUnclaimedPlaceableChanges.GetOrDefault(subBoardId) | mask;
				break;
			case Board.ChangeKind.Gm:
				_perSubBoardMasksOfSectorsWithChangesThisSession[subBoardId] = _perSubBoardMasksOfSectorsWithChangesThisSession.GetOrDefault(subBoardId) | mask;
				_perSubBoardMasksOfSectorsWithUnclaimedOtherChanges[subBoardId] = _perSubBoardMasksOfSectorsWithUnclaimedOtherChanges.GetOrDefault(subBoardId) | mask;
				break;
			
			// Sync changes come from another client's board, so tracking them would upload state
			// this client did not author.
			case Board.ChangeKind.Sync:
				throw new Exception($"It is invalid to try and track {changeKind} modifications");
			case Board.ChangeKind.None:
			default:
				throw new ArgumentOutOfRangeException(nameof(changeKind), changeKind, null);
		}
			
		UpdateAndNotifyIfNeedsSyncing();

		// Be a little more conservative about how often we send sectors with changes when doing many changes rapidly
		_nextTimeToCheckForSectorChanges = Time.time + CHECK_FOR_SECTOR_CHANGES_FREQ;
	}
	#endregion
	
	#region Sync

	private CompressingSyncData SerializeBoardForSync()
	{
		using var ids = new NativeList<SubBoardSectorId>(10, Allocator.Temp);
		// Only sectors changed this session are serialized; the receiver marks these loaded and
		// downloads the rest from the backend.
		AddIdsOfAllSectorsModifiedThisSessionToList(ids);

		// Starts at 512 KiB; the writer owns this Persistent list and hands it to
		// CompressingSyncData, so it is not disposed here.
		var writer = new BrSerialize.Writer(new NativeList<byte>(DEFAULT_STARTING_SYNC_BUFFER_SIZE, Allocator.Persistent));
		BoardSessionManager.Board.SerializeForSync(writer, ids);
		
		// Script state cache is sent so that the receiver can still replay unpersisted script
		// changes after its own later full persist.
		writer.WriteCollectionOfCollections(_scriptStateChangesSinceLastFullPersist);
		
		writer.WriteCollection(_perSubBoardMasksIndicatingWhatSectorsExistOnBackend);
		writer.WriteCollection(_perSubBoardMasksOfSectorsWithChangesThisSession);

		_externalSyncManager.OnSyncSerializeExternal(writer);
		
		return new CompressingSyncData(writer, default);
	}
		
	public (SyncDeserializeResult Result, Board board) DeserializeForSyncAndRegister(NativeList<byte> compressedData)
	{
		using var decompressedData = new NativeList<byte>(16384, Allocator.Persistent);
		var tmp = MiniZ.MakeDecompressTempBuffer(Allocator.Persistent);
		try
		{
			var compressedWrapper = (NativeArray<byte>)compressedData;
			MiniZ.Decompress(ref compressedWrapper, decompressedData, ref tmp);
			
			// The read order below must mirror the write order in SerializeBoardForSync: board,
			// script state cache, backend masks, session-change masks, external data.
			_reader.Reset(decompressedData, 0);
			var result = Board.DeserializeForSync(
				_reader,
				CreatureManager.Instance,
				HideVolumeManager.Instance,
				GmBlockManager.Instance,
				GlobalShaderData.Instance,
				Instance,
				out var board);
			if (result == SyncDeserializeResult.Success)
			{
				// The incoming cache replaces the local one; disposing first frees every local
				// NativeHashMap before they are overwritten.
				DisposeStateChangesDict();
				_reader.ReadCollectionOfCollectionsInto(_scriptStateChangesSinceLastFullPersist);

				// Dispose our local copies before reading in the ones that were sent
				if (_perSubBoardMasksIndicatingWhatSectorsExistOnBackend.IsCreated)
				{
					_perSubBoardMasksIndicatingWhatSectorsExistOnBackend.Dispose();
					_perSubBoardMasksIndicatingWhatSectorsExistOnBackend = default;
				}

				if (_perSubBoardMasksOfSectorsWithChangesThisSession.IsCreated)
				{
					_perSubBoardMasksOfSectorsWithChangesThisSession.Dispose();
					_perSubBoardMasksOfSectorsWithChangesThisSession = default;
				}
				
				// ReadCollection replaces the maps with the sender's copies, so the old ones must
				// be disposed first or their native memory leaks.
				_reader.ReadCollection(out _perSubBoardMasksIndicatingWhatSectorsExistOnBackend);
				_reader.ReadCollection(out _perSubBoardMasksOfSectorsWithChangesThisSession);

				// Mark the sectors that we're sent as having been loaded
				foreach (var (subBoardId, sectorsMask) in _perSubBoardMasksOfSectorsWithChangesThisSession)
					MarkAreaLoaded(subBoardId, sectorsMask);
				
				// Sectors which do not exist on the backend have nothing to load, so we mark them as loaded by using
				// the inverse of the backend mask.
				foreach (var (subBoardId, backendSectorMask) in _perSubBoardMasksIndicatingWhatSectorsExistOnBackend)
					MarkAreaLoaded(subBoardId, ~backendSectorMask);
					
				// Must come after the masks are read, because RegisterBoard replaces the external
				// sync manager that then reads the rest of the stream.
				RegisterBoard(board);
				_externalSyncManager.OnSyncDeserializeExternal(board, _reader);
			}

			return (result, board);
		}
		finally { tmp.Dispose(); }
	}

	#region Sync via client

	private struct GmSyncRequest
	{
		public readonly int RequestId;
		public readonly ClientGuid ClientBeingRequestedToProvideBoard;
		public readonly FetchBoardFromOtherClient OngoingRequest;
		public float Timeout;

		public GmSyncRequest(int requestId, ClientGuid clientBeingRequestedToProvideBoard, FetchBoardFromOtherClient ongoingRequest, float timeout)
		{
			RequestId = requestId;
			ClientBeingRequestedToProvideBoard = clientBeingRequestedToProvideBoard;
			OngoingRequest = ongoingRequest;
			Timeout = timeout;
		}

		public void Deconstruct(out int requestId, out ClientGuid clientBeingRequestedToProvideBoard, out FetchBoardFromOtherClient ongoingRequest, out float timeout)
		{
			requestId = RequestId;
			clientBeingRequestedToProvideBoard = ClientBeingRequestedToProvideBoard;
			ongoingRequest = OngoingRequest;
			timeout = Timeout;
		}
	}

	private static void UpdateSyncRequestTimeouts()
	{
		if (_gmSyncRequests.Count > 0)
		{
			// Remove and notify every request whose timeout has passed
			var now = Time.time;
			// Timed-out requests are told so and removed in the same pass.
			_gmSyncRequests.RemoveAll(x =>
			{
				var (_, _, ongoingRequest, timeout) = x;
				var hasTimedOut = timeout < now;
				if (hasTimedOut)
				{
					ongoingRequest.Msg<FetchBoardFromOtherClient.Timeout>();
				}

				return hasTimedOut;
			});
		}
	}

	public void InformSyncRequestsOfClientWhoHasLeft(ClientGuid clientGuid)
	{
		// Every pending request sent to the client that left is ended with ClientHasLeft.
		_gmSyncRequests.RemoveAll(x =>
		{
			var (_, clientId, ongoingRequest, _) = x;
			var clientHasLeft = clientId == clientGuid;
			if (clientHasLeft)
				ongoingRequest.Msg<FetchBoardFromOtherClient.ClientHasLeft>();
			return clientHasLeft;
		});
	}

	public static bool AskClientForBoard(FetchBoardFromOtherClient request, ClientGuid clientId, BoardGuid boardId)
	{
		if (BoardSessionManager.ClientGuidToPhotonPlayer.TryGetValue(clientId, out var player))
		{
			// Ids only increase and are shared by all requests; the first one sent is 2.
			++_requestId;
			_gmSyncRequests.Add(new GmSyncRequest(_requestId, clientId, request,
				Time.time + GM_SYNC_REQUEST_TIMEOUT));
			Instance.photonView.RPC(nameof(RPC_AskClientForBoard), player, _requestId);
			return true;
		}

		return false;
	}

	private bool IsAbleToUploadTheCurrentBoard()
	{
		// Is it possible to upload
		return BoardSessionManager.HasBoardAndIsInNominalState;
	}
	
	[PunRPC]
	public void RPC_InformClientIfWeAreSyncingTheBoard(int requestId, bool willSync)
	{
		var index = _gmSyncRequests.FindIndex(x => x.RequestId == requestId);
		if (index != -1)
		{
			// The other client may say it will give us the board but not get around to it right away.
			// Due to this, we extend how long to wait by GM_SYNC_PUSH_TIMEOUT every time the other client responds.
			var ongoingSyncRequest = _gmSyncRequests[index];
			ongoingSyncRequest.Timeout += GM_SYNC_PUSH_TIMEOUT;
			_gmSyncRequests[index] = ongoingSyncRequest;
			
			ongoingSyncRequest.OngoingRequest.Msg(
				new FetchBoardFromOtherClient.OtherClientHasSyncIntentResponse() { WillSync = willSync });
		}
	}

	[PunRPC]
	public void RPC_InformClientOfUploadOutcome(int requestId, string syncId)
	{
		var index = _gmSyncRequests.FindIndex(x => x.RequestId == requestId);
		if (index != -1)
		{
			// The other client may say it will give us the board but not get around to it right away.
			// Due to this, we extend how long to wait by GM_SYNC_PUSH_TIMEOUT every time the other client responds.
			var ongoingSyncRequest = _gmSyncRequests[index];
			ongoingSyncRequest.Timeout += GM_SYNC_PUSH_TIMEOUT;
			_gmSyncRequests[index] = ongoingSyncRequest;
			
			ongoingSyncRequest.OngoingRequest.Msg(
				new FetchBoardFromOtherClient.OtherClientHasSyncResult() { SyncId = syncId });
		}
	}

	public static ClientGuid FindClientToPullFrom(HashSet<ClientGuid> preferClientsNotInThisList = null)
	{
		bool ClientStillConnectedAndNotInPreferSet(ClientGuid candidate) =>
			BoardSessionManager.ClientStillConnected(candidate) &&
			(preferClientsNotInThisList == null || !preferClientsNotInThisList.Contains(candidate));
		
		
		// Kept as a last fallback, which ignores preferClientsNotInThisList.
		var someoneToPullFrom = BoardSessionManager.ClientsThatHavePreviouslySuccessfullyLoadedTheBoard.Find(BoardSessionManager.ClientStillConnected);
		// No result when this client is alone or no connected client has loaded the board.
		if (PhotonNetwork.playerList.Length == 1 || someoneToPullFrom == default)
		{
			// No-one to sync from
			return default;
		}

		// Prefer a client that has changed the board, as that client holds the most recent local state
		var clientThatHasChanged = _clientsThatHavePreviouslyChangedTheBoard.Find(ClientStillConnectedAndNotInPreferSet);
		// Clients that announced a change come first, since their local state is newer than the
		// backend.
		if (clientThatHasChanged != ClientGuid.Empty)
			return clientThatHasChanged;
		
		// Otherwise prefer a client that has loaded the board
		var clientThatSyncd = BoardSessionManager.ClientsThatHavePreviouslySuccessfullyLoadedTheBoard.Find(ClientStillConnectedAndNotInPreferSet);
		if (clientThatSyncd != default)
			return clientThatSyncd;
		
		// Fall back to any connected client that has loaded the board
		return someoneToPullFrom;
	}

	/// <summary>
	/// If client is able to do so and is the 'preferred' client to pull from, starts the upload of the board to the backend now, before they request it.
	/// This ensures that, if this client is the preferred one, they won't be left hanging waiting until they ask for the board and then we start the upload.
	/// </summary>
	public void MaybeStartUploadingTheBoardBeforeWeAreAskedToSync(ClientGuid newClientGuid)
	{
		// Am I the preferred client to pull the board from?
		if (LocalClient.Id != FindClientToPullFrom() || !IsAbleToUploadTheCurrentBoard())
			return;

		var uploadInfo = Instance.SerializeBoardForSync();
		GmSyncUploadManager.UploadForSync(newClientGuid, uploadInfo, BoardSessionManager.CurrentBoardInfo);
	}

	[PunRPC]
	public void RPC_AskClientForBoard(int requestId, PhotonMessageInfo msgInfo)
	{
		// Is it possible to upload
		if (!IsAbleToUploadTheCurrentBoard())
		{
			// We reply that we cannot provide a fresh sync.
			Instance.photonView.RPC(nameof(RPC_InformClientIfWeAreSyncingTheBoard), msgInfo.sender, requestId, false);
			return;
		}

		// Find requestee guid
		if (!BoardSessionManager.PhotonIdToClientGuid.TryGetValue(msgInfo.sender.ID, out var clientGuid))
		{
			Instance.photonView.RPC(nameof(RPC_InformClientIfWeAreSyncingTheBoard), msgInfo.sender, requestId, false);
			return;
		}


		// Order matters: a finished upload for this client is reused, then an ongoing one, and
		// only then a new one starts.
		if (GmSyncUploadManager.MaybeClaimAnAlreadySyncdBoardForClient(clientGuid, BoardSessionManager.CurrentBoardInfo, out var proactiveUpload))
		{
			// If the client already had it synced for a previous sync, share the same results.
			Instance.photonView.RPC(nameof(RPC_InformClientOfUploadOutcome), msgInfo.sender, requestId, proactiveUpload.SyncId);
		}
		else if (GmSyncUploadManager.MaybeAttachToOngoingUploadForClient(clientGuid, BoardSessionManager.CurrentBoardInfo, requestId))
		{
			// This client already has an upload of the board ongoing which we're just piggybacking on
			Instance.photonView.RPC(nameof(RPC_InformClientIfWeAreSyncingTheBoard), msgInfo.sender, requestId, true);
		}
		else
		{
			// We're not currently syncing the board and this client has not been synced the board yet, trigger the new sync
			UploadBoardForPlayer(msgInfo.sender, clientGuid, requestId);
			Instance.photonView.RPC(nameof(RPC_InformClientIfWeAreSyncingTheBoard), msgInfo.sender, requestId, true);
		}
	}

	private static void UploadBoardForPlayer(PhotonPlayer forPhotonPlayer, ClientGuid clientGuid, int requestId)
	{
		var uploadInfo = Instance.SerializeBoardForSync();
		GmSyncUploadManager.UploadForSync(clientGuid, uploadInfo, BoardSessionManager.CurrentBoardInfo,
			(success, syncId) =>
			{
				// The outcome is sent whether or not the upload succeeded; the requester reads the
				// result from syncId.
				Instance.photonView.RPC(nameof(RPC_InformClientOfUploadOutcome), forPhotonPlayer, requestId, syncId);
			});
	}

	public static void OnClaimedUploadResult(ClientGuid forClient, int requestId, string syncId)
	{
		if (BoardSessionManager.ClientGuidToPhotonPlayer.TryGetValue(forClient, out var player))
		{
			Instance.photonView.RPC(nameof(RPC_InformClientOfUploadOutcome), player, requestId, syncId);
		}
	}

	private static void AddIdsOfAllSectorsModifiedThisSessionToList(NativeList<SubBoardSectorId> ids)
	{
		foreach (var (subBoardId, mask) in Instance._perSubBoardMasksOfSectorsWithChangesThisSession)
			mask.AppendToListAsSubBoardSectorIds(ids, subBoardId);
	}

	/// <summary>
	/// Atomically fetches the current state of any sectors which have changes since last persist, and then marks them
	/// as having been persisted - until more changes are made.
	/// </summary>
	/// <param name="modifiedSectorIds">List of sectors which was changed since last persist</param>
	private void ClaimModifiedSectorInfoForAdditivePersist(BList<SubBoardSectorId> modifiedSectorIds)
	{
		var changedSectors = _perSubBoardMasksOfSectorsWithUnclaimedOtherChanges;
		
		using (var kva = changedSectors.GetKeyValueArrays(Allocator.Temp))
		{
			var (subBoardIds, sectorMasks) = kva;

			for (int i = 0, length = kva.Length; i < length; i++)
				sectorMasks[i].AppendToListAsSubBoardSectorIds(modifiedSectorIds, subBoardIds[i]);
		}

		// Claiming empties the queue; changes made after this point start a new claim.
		changedSectors.Clear();
	}
	
	/// <summary>
	/// Atomically fetches the current state of any sectors which have changes since last persist, and then marks them
	/// as having been persisted - until more changes are made.
	/// </summary>
	/// <param name="modifiedSectorIds">List of sectors which was changed since last persist</param>
	private void ClaimModifiedSectorInfoForFullPersist(BList<SubBoardSectorId> modifiedSectorIds)
	{
		var changedSectors = _perSubBoardMasksOfSectorsWithUnclaimedPlaceableChanges;
		
		using (var kva = changedSectors.GetKeyValueArrays(Allocator.Temp))
		{
			var (subBoardIds, sectorMasks) = kva;

			for (int i = 0, length = kva.Length; i < length; i++)
			{
				var subBoardId = subBoardIds[i];
				sectorMasks[i].AppendToListAsSubBoardSectorIds(modifiedSectorIds, subBoardId);
				
				// Clear any other changes since we're already doing a full persist
				if (_perSubBoardMasksOfSectorsWithUnclaimedOtherChanges.TryGetValue(subBoardId, out var otherChanges))
				{
					// Sectors getting a full persist drop out of the other-changes mask; an
					// emptied entry is removed so IsEmpty can become true again.
					var newOtherChangesMask = otherChanges & ~sectorMasks[i];
					if (newOtherChangesMask.IsEmpty)
						_perSubBoardMasksOfSectorsWithUnclaimedOtherChanges.Remove(subBoardId);
					else
						_perSubBoardMasksOfSectorsWithUnclaimedOtherChanges[subBoardId] = newOtherChangesMask;
				}
			}
		}

		changedSectors.Clear();
		
		UpdateAndNotifyIfNeedsSyncing();
	}
	#endregion

	#endregion
	#region IBoardModificationTracker

	bool IBoardModificationTracker.OnMessage(short3 zoneCoord, in StateMessage stateMessage) =>
		OnMessage(zoneCoord, stateMessage);

	public bool OnMessage(short3 zoneCoord, in StateMessage stateMessage)
	{
		BoardMath.BaseBoardZoneCoordToInfo(zoneCoord, out var subBoard, out var sector, out var _);
		var subBoardSectorId = new SubBoardSectorId(subBoard, sector);
		
		// By cheking if we're able to modify the map, we ensure the sectors kind of does get streamed in if we're
		// playing around with ScriptStates on parts that might not be streamed yet
		var success = MarkAreaModifiedOrEnqueueIfNotLoaded(subBoardSectorId, Board.ChangeKind.Gm);
		// Messages for sectors that are not loaded are not cached; the sector is requested and
		// false is returned.
		if (success)
			OnMessageDontMarkModified(subBoardSectorId, stateMessage);
		
		return success;
	}

	void IBoardModificationTracker.OnMessageDontMarkModified(SubBoardSectorId id, in StateMessage stateMessage) =>
		OnMessageDontMarkModified(id, stateMessage);

	public void OnMessageDontMarkModified(SubBoardSectorId id, in StateMessage stateMessage)
	{
		// One map per sector, created on first use and kept until a full persist hands it over or
		// the cache is disposed.
		if (!_scriptStateChangesSinceLastFullPersist.TryGetValue(id, out var messages))
			_scriptStateChangesSinceLastFullPersist[id] = messages = new NativeHashMap<QualifiedScriptId, StateMessage>(8, Allocator.Persistent);
		
		// We're storing the latest state for each script, so this merges all the changes into one delta that can later
		// be replayed to apply to the persisted board
		// Note this is purely for persist reasons, networking immediately propagates each update blob 
		messages[stateMessage.QualifiedScriptId] = stateMessage;
	}
	
	public static NativeHashMap<QualifiedScriptId, StateMessage> CollectCachedStateChangesForSector(SubBoardSectorId id, bool fullPersist)
	{
		NativeHashMap<QualifiedScriptId, StateMessage> tmpMessages;
		// A missing sector yields default, a map that is not created, which
		// MergeCachedScriptMessageSetAndDispose ignores.
		if (_scriptStateChangesSinceLastFullPersist.TryGetValue(id, out var messages))
		{
			// For a full persist the cached map itself is given away and removed, so the caller
			// now owns it and must dispose it.
			if (fullPersist)
			{
				// Hand the cached messages over to the caller
				_scriptStateChangesSinceLastFullPersist.Remove(id);
				return messages;
			}
			
			// Copy the values into another map to return to the caller
			tmpMessages = new NativeHashMap<QualifiedScriptId, StateMessage>(50, Allocator.Persistent);
			foreach (var (id2, message) in messages)
			{
				tmpMessages[id2] = message;
				Debug.Log("~instructionIndex=" + message.InstructionIndex);
			}
			return tmpMessages;
		}
		return default;
	}
	
	public static void MergeCachedScriptMessageSetAndDispose(BoardInfo boardInfo, bool fullPersist, SubBoardSectorId id, NativeHashMap<QualifiedScriptId, StateMessage> messages)
	{
		if (!messages.IsCreated)
			return;
		
		// Results for a board that is no longer current are dropped.
		if (boardInfo.Id != BoardSessionManager.CurrentBoardInfo.Id)
		{
			messages.Dispose();
			return;
		}
		
		// Additive results are discarded; the cache is only reset by a full persist.
		if (!fullPersist)
		{
			messages.Dispose();
			return;
		}
		
		// Messages received during the upload are newer, so they overwrite the uploaded ones. The
		// caller's map becomes the cache entry and the old entry is disposed.
		if (_scriptStateChangesSinceLastFullPersist.TryGetValue(id, out var dictionaryMessages))
		{
			foreach (var (messageId, message) in dictionaryMessages)
				messages[messageId] = message;
			_scriptStateChangesSinceLastFullPersist[id] = messages;
			dictionaryMessages.Dispose();
		}
		else
		{
			_scriptStateChangesSinceLastFullPersist[id] = messages;
		}
	}
	#endregion

	public static SectorsMask RemoveLoadedSectorsFromMask(SubBoardId subBoardId, SectorsMask sectorsMask)
	{
		if (HasInstance)
		{
			if (Instance._perSubBoardMasksIndicatingWhichSectorsAreLoaded.TryGetValue(subBoardId, out var loadedMask))
				sectorsMask &= ~loadedMask;
		}
		return sectorsMask;
	}

	#region Region loaded management
	
	public static void MarkAreaLoaded(SubBoardSectorId subBoardSectorId)
	{
		var (subBoardId, sectorId) = subBoardSectorId;
		var mask = BoardMath.MakeSectorMaskForSingleSector(sectorId);
		Instance.MarkAreaLoaded(subBoardId, mask);
	}
	
	private void MarkAreaLoaded(SubBoardId subBoardId, SectorsMask sectorsMask)
	{
		_perSubBoardMasksIndicatingWhichSectorsAreLoaded[subBoardId] = _perSubBoardMasksIndicatingWhichSectorsAreLoaded.GetOrDefault(subBoardId) | sectorsMask;
	}

	public void MarkSectorAsFailedToLoad(SubBoardSectorId subBoardSectorId, SectorLoadFailureReason failureReason)
	{
		var (subBoardId, sectorId) = subBoardSectorId;
		
		_idsOfSectorsWhichHaveFailedToLoad[subBoardSectorId] = failureReason;

		var mask = BoardMath.MakeSectorMaskForSingleSector(sectorId);
		_perSubBoardMasksIndicatingWhichSectorsHaveFailedToLoad[subBoardId] = _perSubBoardMasksIndicatingWhichSectorsHaveFailedToLoad.GetOrDefault(subBoardId) | mask;
	}

	public void RemoveFailStateFromSector(SubBoardSectorId subBoardSectorId)
	{
		_idsOfSectorsWhichHaveFailedToLoad.Remove(subBoardSectorId);
		
		var (subBoardId, sectorId) = subBoardSectorId;
		if (_perSubBoardMasksIndicatingWhichSectorsHaveFailedToLoad.TryGetValue(subBoardId, out var failSectorMask))
		{
			var mask = ~BoardMath.MakeSectorMaskForSingleSector(sectorId);
			_perSubBoardMasksIndicatingWhichSectorsHaveFailedToLoad[subBoardId] = failSectorMask & mask;
		}
	}
	
	#region Backend sector change tracking
	
	public static bool TryAddBackendSubBoardSectorMask(SubBoardId subBoardId, SectorsMask sectorsMask)
	{
		// Only the first mask seen for a sub-board is kept; later calls return false and leave
		// both maps unchanged.
		var added = Instance._perSubBoardMasksIndicatingWhatSectorsExistOnBackend.TryAdd(subBoardId, sectorsMask);

		if (added)
		{
			// Invert the sectorsMask, to mark all sectors which don't exist on the backend as being "considered loaded",
			// so that they are no longer checked for syncing
			Instance._perSubBoardMasksIndicatingWhichSectorsAreLoaded.Add(subBoardId, ~sectorsMask);
		}
		
		return added;
	}

	public static bool SubBoardExistedOnBackend(SubBoardId subBoardId)
	{
		return Instance._perSubBoardMasksIndicatingWhatSectorsExistOnBackend.ContainsKey(subBoardId);
	}
	
	public static bool TryGetLocalCopyOfBackendSubBoardSectorMasks(SubBoardId subBoardId, out SectorsMask sectorMask)
	{
		return Instance._perSubBoardMasksIndicatingWhatSectorsExistOnBackend.TryGetValue(subBoardId, out sectorMask);
	}
	
	#endregion
	#region IsRegionLoaded
	
	public bool IsAreaLoaded(short3 zoneCoord)
	{
		BoardMath.BaseBoardZoneCoordToInfo(zoneCoord, out var subBoardId, out var sectorId, out var _);
		var sectorsMask = BoardMath.MakeSectorMaskForSingleSector(sectorId);
		return IsAreaLoaded(subBoardId, sectorsMask);
	}
	
	private bool IsAreaLoaded(SubBoardId subBoardId, SectorsMask mask)
	{
		// A sub-board with no entry counts as not loaded, even for an empty mask.
		return _perSubBoardMasksIndicatingWhichSectorsAreLoaded.TryGetValue(subBoardId, out var loadedMask) && (mask & loadedMask) == mask;
	}
	
	public bool CheckIfIsAreaLoadedEnqueuingIfNot(short3 zoneCoord)
	{
		BoardMath.BaseBoardZoneCoordToInfo(zoneCoord, out var subBoardId, out var sectorId, out var _);
		var sectorsMask = BoardMath.MakeSectorMaskForSingleSector(sectorId);
		return CheckIfIsAreaLoadedEnqueuingIfNot(subBoardId, sectorsMask);
	}
	
	public bool CheckIfIsAreaLoadedEnqueuingIfNot(SubBoardId subBoardId, SectorsMask sectorsMask)
	{
		var isLoaded = IsAreaLoaded(subBoardId, sectorsMask);
		if (!isLoaded)
			SectorDownloadManager.RequestForSectors(subBoardId, sectorsMask);
		return isLoaded;
	}
	
	public bool CheckIfIsAreaLoadedEnqueuingIfNot(short3 minZoneCoord, short3 maxZoneCoord)
	{
		BoardMath.BaseBoardZoneCoordToInfo(minZoneCoord, out var subBoard0, out var sector0, out var _);
		BoardMath.BaseBoardZoneCoordToInfo(maxZoneCoord, out var subBoard1, out var sector1, out var _);
		if (subBoard0 == subBoard1)
		{
			var (sector0Mask, sector1Mask) = BoardMath.MakeSectorMasks(sector0, sector1);
			var mask = sector0Mask & sector1Mask;
			return CheckIfIsAreaLoadedEnqueuingIfNot(subBoard0, mask);
		}

		BoardMath.SectorRegionCoordsAndMasks(
			subBoard0,
			sector0,
			subBoard1,
			sector1,
			out var subBoard0Coord,
			out var subBoard1Coord,
			out var xMinMask,
			out var xMaxMask,
			out var yMinMask,
			out var yMaxMask,
			out var zMinMask,
			out var zMaxMask);
		
		return CheckIfIsAreaLoadedEnqueuingIfNotLoopImpl(
			subBoard0Coord,
			subBoard1Coord,
			xMinMask,
			xMaxMask,
			yMinMask,
			yMaxMask,
			zMinMask,
			zMaxMask);
	}
	
	/// <summary>
	/// Checks if the area is loaded, and enqueues the sectors which are not.
	/// </summary>
	/// <returns>True if the area is loaded</returns>
	private bool CheckIfIsAreaLoadedEnqueuingIfNotLoopImpl(byte3 minSubBoardCoord, byte3 maxSubBoardCoord, SectorsMask xMinMask, SectorsMask xMaxMask, SectorsMask yMinMask, SectorsMask yMaxMask, SectorsMask zMinMask, SectorsMask zMaxMask)
	{
		var allLoaded = true;
		for (var z = minSubBoardCoord.z; z <= maxSubBoardCoord.z; z++)
		{
			var zMask = z == minSubBoardCoord.z ? zMinMask : SectorsMask.Full;
			if (z == maxSubBoardCoord.z)
				zMask &= zMaxMask;
			for (var y = minSubBoardCoord.y; y <= maxSubBoardCoord.y; y++)
			{
				var yMask = y == minSubBoardCoord.y ? yMinMask : SectorsMask.Full;
				if (y == maxSubBoardCoord.y)
					yMask &= yMaxMask;
				for (var x = minSubBoardCoord.x; x <= maxSubBoardCoord.x; x++)
				{
					var xMask = x == minSubBoardCoord.x ? xMinMask : SectorsMask.Full;
					if (x == maxSubBoardCoord.x)
						xMask &= xMaxMask;

					var subBoardId = new SubBoardId(new byte3(x, y, z));
					var mask = xMask & yMask & zMask;
					// Unlike the marking path, every missing sub-board is requested, not just the
					// first.
					if (!IsAreaLoaded(subBoardId, mask))
					{
						allLoaded = false;
						SectorDownloadManager.RequestForSectors(subBoardId, mask);
					}
				}
			}
		}
		
		return allLoaded;
	}
	#endregion
	#region UI

	public readonly struct ZoneStatus
	{
		public readonly UnityEngine.Bounds Bounds;
		public readonly SectorLoadFailureReason AbnormalStatus;

		public ZoneStatus(Bounds bounds, SectorLoadFailureReason abnormalStatus)
		{
			Bounds = bounds;
			AbnormalStatus = abnormalStatus;
		}
	}

	public void FetchBoundsAndStateOfNearbyZones(
		in float3 pos,
		float xzRange,
		float yRange,
		ref NativeList<ZoneStatus> bounds)
	{
		FetchBoundsAndStateOfNearbyZonesImpl(in pos, xzRange, yRange, ref bounds, ref _perSubBoardMasksIndicatingWhichSectorsAreLoaded, ref _idsOfSectorsWhichHaveFailedToLoad);
	}
	
	private static void FetchBoundsAndStateOfNearbyZonesImpl(
		in float3 pos,
		float xzRange,
		float yRange,
		ref NativeList<ZoneStatus> bounds,
		ref NativeHashMap<SubBoardId, SectorsMask> loadedSectors,
		ref NativeHashMap<SubBoardSectorId, SectorLoadFailureReason> failedSectors)
	{
		// Zone sizes seen here disagree: zones are stepped at 16 units, while the change check
		// divides by 128. Consecutive samples that fall in the same 128-unit cube reuse the
		// previous load and fail status instead of looking it up again, so only the first sample
		// in each cube is looked up.
		var prevZone = new int3(int.MinValue);
		var prevStatus = false;
		var fail = SectorLoadFailureReason.None;
		
		var zoneSize = new float3(128, 128, 128);
		// Squared so that it can be compared with distancesq without a square root.
		float maxRange = xzRange * xzRange;
		// Range in 16-unit steps, rounded up, e.g. xzRange 40 gives ceil(2.5) = 3, so x and z run
		// over -3..3.
		var rangeInZones =(int)ceil(xzRange / 16);
		var yRangeInZones = (int)ceil(yRange / 16);
		// Snaps pos to the centre of its 16-unit cell, e.g. pos.x = 37 gives floor(37/16)*16+8 =
		// 40.
		var curZonePos = floor(pos / 16) * 16f + 8;
		for (int z = -rangeInZones; z <= rangeInZones; z++)
		{
			for (int y = -yRangeInZones; y <= yRangeInZones; y++)
			{
				for (int x = -rangeInZones; x <= rangeInZones; x++)
				{
					var pos2 =  curZonePos + new float3(x, y, z) * 16f;
					// The xz test is a circle (squared distance), the y test a slab of half-height
					// yRange; both bounds are exclusive.
					if (distancesq(pos2.xz, pos.xz) >= maxRange || distance(pos2.y, pos.y) >= yRange)
						continue;
						
					var hasEncompassingZoneSizedCube = (int3)floor(pos2 / zoneSize);
					if (!hasEncompassingZoneSizedCube.Equals(prevZone))
					{
						prevZone = hasEncompassingZoneSizedCube;
						// The clamped conversion keeps samples that lie past the board edge mapped
						// onto a valid sub-board and sector.
						BoardMath.ClampedBaseBoardZoneCoordToInfo(
							BoardMath.PosToZoneCoord(pos2),
							out var subBoard1,
							out var sector1,
							out var _);
						var mask1 = BoardMath.MakeSectorMaskForSingleSector(sector1);
						
						prevStatus = loadedSectors.TryGetValue(subBoard1, out var loadedMask1) && (mask1 & loadedMask1) == mask1;
						var key = new SubBoardSectorId(subBoard1, sector1);
						fail = failedSectors.GetOrDefault(key, SectorLoadFailureReason.None);
					}
					// Only zones that are not loaded are reported, together with any failure
					// reason recorded for their sector.
					if (!prevStatus)
						bounds.Add(new ZoneStatus(new Bounds(pos2, Zone.Size), fail));
				}
			}
		}
	}
	#endregion
	#endregion
}
