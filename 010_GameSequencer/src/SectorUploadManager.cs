/*
 * Queues changed sectors for upload and runs up to three uploads at once, all driven from Update.
 * Enqueue puts new sectors at the front of a static queue, or upgrades an already queued entry to
 * a full persist. Each frame, distances to the camera are refreshed and one bubble pass moves the
 * nearest entry toward the end. Finished uploads are then removed or retried, and the entry
 * nearest the end whose sector is not already uploading gets a SectorSerializer and an
 * UploadSectorToBackend. Handles from ForceSaveAndEnqueueAllBoardChanges are signalled once
 * nothing is running or queued; all this state is static and shared by every caller.
 */
using System;
using Bounce;
using Bounce.ManagedCollections;
using DataModel;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

public class SectorUploadManager : Bounce.Singletons.SimpleSingletonBehaviour<SectorUploadManager>
{
    // Upload handling
    // We expect no duplicates on the queue
    
    private const int CONCURRENT_UPLOAD_COUNT = 3;

    /// <summary>
    /// In-flight uploads; StartUpload is only called while fewer than three are listed, so the list
    /// never holds more than three.
    /// </summary>
    private static readonly BList<UploadSectorToBackend> _ongoing = new(CONCURRENT_UPLOAD_COUNT);
    /// <summary>
    /// Uploads are taken from the end, so the last entries are the next candidates.
    /// </summary>
    private static readonly BList<Modified> _queue = new(10);
    /// <summary>
    /// Completion handles that wait for both the queue and the uploads to drain.
    /// </summary>
    private static readonly BList<SyncCompleteNotifier.Handle> _waitingOnCompletion = new(4);

    public static bool HasOngoingUploads => _ongoing.Length != 0;

    protected override void OnSetupInternals() { }

    protected override void OnInstanceDestroy() { }

    private void Update()
    {
        // Succeeded uploads may consume the scripting states that was waiting
        // to be uploaded as part of a sector, so refresh sooner
        // must use camerapos, or will be be slow?

        UpdateDistancesAndPerformOneSortSweep(CameraController.HasInstance
            ? CameraController.Position 
            : float3.zero
        );
        // Finished uploads are cleared before a new one starts so their slots count as free this
        // frame; at most one upload starts per frame.
        UpdateOngoingUploads();
        MaybeStartEnqueuedUpload();
        // Runs last so it sees the state left by this frame's removals and start.
        UpdateHandlesWaitingOnCompletion();
    }

    private static void UpdateHandlesWaitingOnCompletion()
    {
        // Waiters are released together only when no upload is running and nothing is queued;
        // until then they stay listed.
        if (_waitingOnCompletion.Length != 0 && _ongoing.Length == 0 && _queue.Length == 0)
        {
            var buffer = _waitingOnCompletion.GetBufferUnsafe(out var count);
            for (int i = 0; i < count; i++)
            {
                buffer[i].SignalCompletion();
            }

            _waitingOnCompletion.Clear();
        }
    }

    private static void UpdateOngoingUploads()
    {
        // Walks backwards because RemoveAtSwapBack moves the last element into slot i, which has
        // already been visited.
        for (int i = _ongoing.Length - 1; i >= 0; i--)
        {
            var o = _ongoing[i];
            o.Update();
            if (o.HasCompleted)
            {
                // Success frees the slot at once; a failure frees it only when Retry(3) returns
                // false, otherwise the upload stays listed and is updated again next frame.
                if (o.HasSucceeded)
                {
                    _ongoing.RemoveAtSwapBack(i);
                    o.Dispose();
                }
                else if (!o.Retry(3))
                {
                    // If the handler was never called then the data we serialized is needed
                    // again (Otherwise we would download a sector or generally fetch the board)
                    _ongoing.RemoveAtSwapBack(i);
                    o.Dispose();
                }
            }
        }
    }

    private static void MaybeStartEnqueuedUpload()
    {
        // Nothing starts while all three slots are busy or the queue is empty.
        if (_ongoing.Length < CONCURRENT_UPLOAD_COUNT && _queue.Length != 0)
        {
            Debug.Log("~SectorUploadManager: Popping from queue and starting upload (theoretically)");
            var i = IndexOfEnqueuedWhichIsNotAnOngoingSector();
            // Every queued sector is already uploading, so this one waits for a later frame.
            if (i == -1) return;
            var modified = _queue[i];
            // Swap-back removal moves the last entry into slot i, which disturbs the order until
            // later sort passes.
            _queue.RemoveAtSwapBack(i);
            StartUpload(ref modified);
        }
    }

    private static int IndexOfEnqueuedWhichIsNotAnOngoingSector()
    {
        // Searching from the end prefers the entries the sort pass carries toward the nearest
        // sector, and skips sectors that already have an upload running.
        for (int i = _queue.Length - 1; i >= 0; i--)   
        {
            if (IndexOfOngoingSector(_queue[i].Id) == -1) return i;
        }

        return -1;
    }

    private static int IndexOfOngoingSector(DataModel.SubBoardSectorId id)
    {
        for (int i = _ongoing.Length - 1; i >= 0; i--)   
        {
            if (_ongoing[i].SubBoardSectorId == id) return i;
        }

        return -1;
    }

    private static void StartUpload(ref Modified modified)
    {
        var boardInfo = BoardSessionManager.CurrentBoardInfo;
        var board = BoardSessionManager.Board;
        
        // Builds and starts a serializer with batched scheduling only when the entry has none yet;
        // an entry prepared by a forced save keeps its serializer.
        modified.EnsureSectorData(boardInfo, board, default, true);
        // The copy now holding the serializer moves into the upload together with its callbacks.
        _ongoing.Add(new UploadSectorToBackend(modified, modified.OnSuccess, modified.OnFailure));
    }

    public static void Enqueue(BoardInfo boardInfo, BList<DataModel.SubBoardSectorId> changedSectors, Action onSuccess, Action onFailure, bool fullPersist)
    {
        // We're ignoring sectors that are currently uploading here.
        if (fullPersist) EnsureFullPersistIfAlreadyInQueue(changedSectors);
        // With fullPersist, already queued sectors were removed from changedSectors above, so only
        // new ones are added; the caller's list is changed.
        AddSectorsToQueue(boardInfo, changedSectors, onSuccess, onFailure, fullPersist);
    }

    private static void EnsureFullPersistIfAlreadyInQueue(BList<DataModel.SubBoardSectorId> ids)
    {
        // Walks backwards because RemoveAtSwapBack fills slot i from the end of the list.
        for (int i = ids.Length - 1; i >= 0; i--)
        {
            // Ensure if total persist is required
            var id = ids[i];
            var index = IndexOfQueueElement(id);
            if (index != -1)
            {
                Debug.Log($"~SectorUploadManager: Remove id {id}");
                ids.RemoveAtSwapBack(i);
                // Upgrades the queued entry instead of adding a second one; the OR in
                // EnsurePersistStyle means a full persist is never downgraded.
                _queue[index].EnsurePersistStyle(fullPersist: true);
            }
        }
    }

    private static void AddSectorsToQueue(BoardInfo boardInfo, BList<DataModel.SubBoardSectorId> ids, Action onSuccess, Action onFailure, bool fullPersist)
    {
        int additionalCount = ids.Length;
        if (additionalCount == 0) return;
        int oldLen = _queue.Length;
        _queue.Resize(oldLen + additionalCount);
        // Shifts the existing entries up so the new ones land at the front, far from the end where
        // uploads are taken. Example: [A,B] with ids [x,y] resizes to 4, copies to [A,B,A,B], then
        // fills to [x,y,A,B].
        for (int i = oldLen - 1; i >= 0; i--) _queue[i + additionalCount] = _queue[i];
        for (int i = 0; i < additionalCount; i++)
        {
            // New entries have no serializer yet; one is created when the upload starts or on a
            // forced save.
            _queue[i] = new Modified(boardInfo, ids[i], default, onSuccess, onFailure, fullPersist);
            Debug.Log($"~{nameof(SectorUploadManager)}: Adding {ids[i]} to the queue");
        }
    }

    private static int IndexOfQueueElement(DataModel.SubBoardSectorId id)
    {
        for (int i = _queue.Length, j = 0; j < i; j++)
            if (_queue[j].Id == id)
                return j;
        return -1;
    }

    public static void CancelAllUploads()
    {
        // Running uploads are disposed and removed, while queued ones only free a serializer if
        // one was created; this method calls no success or failure callbacks itself.
        while (_ongoing.Length != 0)
        {
            var i = _ongoing.Length - 1;
            _ongoing[i].Dispose();
            _ongoing.RemoveAtSwapBack(i);
        }
        
        while (_queue.Length != 0)
        {
            var i = _queue.Length - 1;
            _queue[i].DisposeForCancel();
            _queue.RemoveAtSwapBack(i);
        }
    }
    
    private static void UpdateDistancesAndPerformOneSortSweep(float3 camPos)
    {
        // I feel like this work can be rather expensive actually. I mean, if we have to get new job handles... Meh
        // Yeah, it's kind of expensive since we have there can be a good amount of modifiers, and they can have
        // multipe jobs. We have to gather all jobs and then schedule the job, re-using it?

        var len = _queue.Length;
        // Modified is a struct, so each entry is copied, updated and written back.
        for (int i = 0; i < len; i++)
        {
            var modified = _queue[i];
            modified.DistanceSqToCam = math.distancesq(modified.SortPosition, camPos);
            _queue[i] = modified;
        }

        {
            var end = len - 1;
            // One bubble pass: an entry nearer than the one after it is swapped forward, carrying
            // the nearest entry to the end. Example: distances [4,1,9] become [4,9,1], and later
            // frames continue the sort.
            for (int i = 0; i < end; i++)
            {
                var a = i + 1;
                if (_queue[i].DistanceSqToCam < _queue[a].DistanceSqToCam)
                {
                    var t = _queue[i];
                    _queue[i] = _queue[a];
                    _queue[a] = t;
                }
            }
        }
    }

    public static void ForceSaveAndEnqueueAllBoardChanges(BoardInfo boardInfo, Board board, SyncCompleteNotifier.Handle handle = default)
    {
        // Makes BoardSyncManager push every pending change into the queue before the entries are
        // prepared.
        BoardSyncManager.ForceEnqueueAllBoardChanges();

        // Scheduling
        JobHandle dependsOn = default;
        var len = _queue.Length;
        for (int i = 0; i < len; i++)
        {
            var modified = _queue[i];
            // Creates serializers without batch scheduling so every job goes out in the single
            // ScheduleBatchedJobs call below; dependsOn stays default, so sectors do not wait on
            // each other.
            modified.EnsureSectorData(boardInfo, board, dependsOn, false);
            _queue[i] = modified;
        }
        JobHandle.ScheduleBatchedJobs();
        for (int i = 0; i < len; i++)
        {
            // Blocks until every queued sector has finished collating; serialization, writing and
            // upload still continue afterwards.
            _queue[i].SectorSerializer.CompleteAllCollateJobs();
        }

        // Tricky one: We will need to wait until all things are done saving in full before we can consider
        // matters complete
        if (handle.IsCreated) _waitingOnCompletion.Add(handle);
    }

    /// <summary>
    /// Queue entry for one sector. Because it is a struct, changes to the distance, persist style
    /// or serializer last only once the entry is written back.
    /// </summary>
    public struct Modified
    {
        public readonly BoardInfo BoardInfo;
        public readonly DataModel.SubBoardSectorId Id;
        public readonly float3 SortPosition;
        public float DistanceSqToCam;
        public SectorSerializer SectorSerializer { get; private set; }
        public bool FullPersist { get; private set; }
        public readonly Action OnSuccess;
        public readonly Action OnFailure;

        public Modified(BoardInfo boardInfo, DataModel.SubBoardSectorId id, SectorSerializer sectorSerializer, 
            Action onSuccess, Action onFailure, bool fullPersist)
        {
            BoardInfo = boardInfo;
            Id = id;
            // The sort position is fixed at the sector centre.
            SortPosition = BoardMath.SectorCenterPos(Id);
            DistanceSqToCam = 0;
            SectorSerializer = sectorSerializer;
            FullPersist = fullPersist;
            OnSuccess = onSuccess;
            OnFailure = onFailure;
        }

        public void EnsurePersistStyle(bool fullPersist)
        {
            FullPersist |= fullPersist;
        }

        /// <summary>
        /// The board class is immutable. If it were not the job scheduling in this context would be more involved.
        /// </summary>
        public void EnsureSectorData(BoardInfo boardInfo, Board board, JobHandle dependsOn, bool scheduleBatchedJobs)
        {
            if (SectorSerializer == null)
            {
                // Refuses to build from a board other than the one the entry was queued for.
                BDebug.AssertHard(boardInfo.Id == BoardInfo.Id, "The board the sector is from is no longer current");
                var sector = board.GetSector(Id);
                SectorSerializer = new SectorSerializer(board, Id, FullPersist);
                // The sector collates into the new serializer after dependsOn, and the sector's
                // cached script messages are attached before serializing starts, since zone Add
                // asserts that it has not begun.
                sector.CollateForPersistence(SectorSerializer, FullPersist, dependsOn);
                if (BoardSyncManager.HasInstance) SectorSerializer.Add(BoardSyncManager.CollectCachedStateChangesForSector(Id, FullPersist));
                var dataPath = EnsureAndGetSectorsDir(BoardInfo);
                SectorSerializer.StartSerializing(dataPath, scheduleBatchedJobs);
            }
        }
        
        public void DisposeForCancel()
        {
            // Frees the serializer only if one was created.
            SectorSerializer?.Dispose();
        }
    }
    
    public static string EnsureAndGetSectorsDir(BoardInfo boardInfo)
    {
        // Returns the board's persist directory after making sure it exists; serializers write
        // their files there.
        var boardSyncDir = BoardSyncManager.GetBoardPersistDir(boardInfo);
        return FileB.EnsureDir(boardSyncDir);
    }
}
