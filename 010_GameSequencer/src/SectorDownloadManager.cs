/*
 * Streams sectors of the current board in from a backend around registered focus points, then
 * deserializes them into the board. Each Update turns focus-point movement into per-sub-board
 * sector masks and asks the backend which sectors exist in sub-boards it has not yet described. It
 * then sends batched summary requests at most once per second. Each returned summary either starts
 * an async read of cached files or queues a download, with up to three downloads running at once;
 * a finished download starts its file reads. Completed reads are MiniZ-decompressed and
 * deserialized, persist file first and additive file second, and the sector is marked loaded in
 * BoardSyncManager. All tracking state is static, and backend responses are ignored if the board
 * id changed while they were in flight.
 */
using Bounce.Sectors;
using System;
using System.Collections.Generic;
using System.IO;
using static BrSerialize;
using GarteTro;
using Bounce;
using Bounce.Unmanaged;
using Bounce.Mathematics;
using Bounce.Singletons;
using DataModel;
using NetMiniZ;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.IO.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using static Unity.IO.LowLevel.Unsafe.AsyncReadManager;
using Random = UnityEngine.Random;

/// <summary>
/// Singleton component. The static native containers exist only between OnSetupInternals and
/// OnInstanceDestroy, so static calls that touch them need the instance to have been set up.
/// </summary>
public class SectorDownloadManager : SimpleSingletonBehaviour<SectorDownloadManager>
{
    /// <summary>
    /// Index of a slot in _focusPoints plus the slot's RegisteredVersion at registration time.
    /// UnregisterFocusPoint bumps that version, so older handles to the same slot stop being valid.
    /// </summary>
    public readonly struct FocusHandle
    {
        public readonly ushort Value;
        public readonly ushort Version;

        internal FocusHandle(ushort value, ushort version)
        {
            Value = value;
            Version = version;
        }
    }

    /// <summary>
    /// Position is written by callers, and LastPosition is the position last turned into bounds.
    /// The Min/Max ids are the sub-board and sector corners of the box Position ± Range. HasChanged
    /// marks a box that still has to be expanded into sector masks.
    /// </summary>
    private struct FocusPoint
    {
        public float3 Position;
        public float3 LastPosition;
        public float3 Range;
        public SubBoardId MinSubBoardId;
        public SubBoardId MaxSubBoardId;
        public SectorId MinSectorId;
        public SectorId MaxSectorId;
        public bool HasChanged;
        public bool IsRegistered;
        public ushort RegisteredVersion;
    }

    /// <summary>
    /// Everything needed to fetch one sector's two files. LoadOrEnqueueSector sets a path to null
    /// when the summary has no URL for that file.
    /// </summary>
    public readonly struct PendingDownload
    {
        public readonly BoardInfo BoardInfo;
        public readonly SubBoardSectorId Id;
        public readonly MD5 PersistMd5;
        public readonly string PersistUrl;
        public readonly string PersistCacheFilePath;
        public readonly MD5 AdditiveMd5;
        public readonly string AdditiveUrl;
        public readonly string AdditiveCacheFilePath;

        public PendingDownload(BoardInfo boardInfo, SubBoardSectorId id, MD5 persistMd5, string persistUrl, string persistCacheFilePath, MD5 additiveMd5, string additiveUrl, string additiveCacheFilePath)
        {
            BoardInfo = boardInfo;
            Id = id;
            PersistMd5 = persistMd5;
            PersistUrl = persistUrl;
            PersistCacheFilePath = persistCacheFilePath;
            AdditiveMd5 = additiveMd5;
            AdditiveUrl = additiveUrl;
            AdditiveCacheFilePath = additiveCacheFilePath;
        }
    }

    /// <summary>
    /// Owns the native buffer that AsyncReadManager fills and the one-element ReadCommand array
    /// whose pointer targets it. Both must stay alive until the read is no longer in progress.
    /// </summary>
    private class OngoingSectorFileRead
    {
        public readonly string Path;
        public readonly ReadHandle ReadHandle;
        /// <summary>
        /// Returns default once the command array has been disposed.
        /// </summary>
        public ReadCommand ReadCommand => _readCommand.IsCreated ? _readCommand[0] : default;
        public readonly NativeArray<byte> Data;
        private NativeArray<ReadCommand> _readCommand;

        public OngoingSectorFileRead(string path, ReadHandle readHandle, NativeArray<ReadCommand> readCommandArr, NativeArray<byte> data)
        {
            Path = path;
            ReadHandle = readHandle;
            _readCommand = readCommandArr;
            Data = data;
        }

        public void DisposeAll()
        {
            DisposeAllExceptData();
            if(Data.IsCreated)
                Data.Dispose();
        }

        /// <summary>
        /// Resets the field after disposing, so a later DisposeAll skips the command array instead
        /// of disposing it twice.
        /// </summary>
        public void DisposeAllExceptData()
        {
            if(_readCommand.IsCreated)
            {
                _readCommand.Dispose();
                _readCommand = default;
            }
        }
    }

    /// <summary>
    /// Pairs the reads of one sector's persist and additive files; either read is null when the
    /// sector has no such file.
    /// </summary>
    private readonly struct LoadingSector
    {
        public readonly BoardGuid BoardId;
        public readonly SubBoardSectorId Id;
        public readonly OngoingSectorFileRead PersistRead;
        public readonly OngoingSectorFileRead AdditiveRead;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when either non-null read is still
        /// InProgress.
        /// </summary>
        public bool InProgress => PersistRead != null && PersistRead.ReadHandle.Status == ReadStatus.InProgress || AdditiveRead != null && AdditiveRead.ReadHandle.Status == ReadStatus.InProgress;
        /// <summary>
        /// A null read counts as done. Any non-null read that is not Complete makes the whole
        /// sector fail. For example, a null persist read with a Complete additive read gives true,
        /// but a Failed additive read gives false.
        /// </summary>
        public bool Succeeded => (PersistRead == null || PersistRead.ReadHandle.Status == ReadStatus.Complete) && (AdditiveRead == null || AdditiveRead.ReadHandle.Status == ReadStatus.Complete);

        public LoadingSector(BoardGuid boardId, SubBoardSectorId id, OngoingSectorFileRead persistRead, OngoingSectorFileRead additiveRead)
        {
            BoardId = boardId;
            Id = id;
            PersistRead = persistRead;
            AdditiveRead = additiveRead;
        }
    }

    #region Statics

    /// <summary>
    /// Half-extent of a focus point's box in world units, applied on every axis.
    /// </summary>
    public const float DEFAULT_FOCUS_POINT_RANGE = 256f;
    /// <summary>
    /// Seconds between batched summary requests in Update.
    /// </summary>
    private const float SECTOR_QUERY_FREQUENCY = 1f;
    /// <summary>
    /// Number of download slots in _ongoingDownloads.
    /// </summary>
    private const int MAX_CONCURRENT_DOWNLOADS_COUNT = 3;

    /// <summary>
    /// Latest summary per sector; a repeated summary overwrites the earlier one.
    /// </summary>
    private static readonly Dictionary<SubBoardSectorId, Api3SectorSummary0> _summaries = new Dictionary<SubBoardSectorId, Api3SectorSummary0>(32);
    private static readonly List<LoadingSector> _loadingSectors = new List<LoadingSector>(4);
    /// <summary>
    /// Fixed slots, where null marks a free slot.
    /// </summary>
    private static readonly DownloadSectorFromBackend[] _ongoingDownloads = new DownloadSectorFromBackend[MAX_CONCURRENT_DOWNLOADS_COUNT];
    /// <summary>
    /// Downloads waiting for a free slot; EnqueueNewDownloads takes them from the end, last in
    /// first out.
    /// </summary>
    private static readonly List<PendingDownload> _pendingDownloads = new List<PendingDownload>(16);
    /// <summary>
    /// Shared reader, reset onto each decompressed buffer before use.
    /// </summary>
    private static readonly Reader _reader = new Reader();

    private static NativeList<FocusPoint> _focusPoints;
    /// <summary>
    /// Set by registration and board changes so the next Update expands focus points even if no
    /// position moved.
    /// </summary>
    private static bool _forceFocusPointsUpdate;
    /// <summary>
    /// A default Id means no board is active, and Update does nothing.
    /// </summary>
    private static BoardInfo _boardInfo;

    private static NativeHashMap<SubBoardId, SectorsMask> _idsOfSubBoardsWeAreCurrentlyQueryingBackendForTheSectorsMasks; // When we request the SubBoardMasks of sectors that never existed in the backend, we track them here. IMPORTANT: This list grows until the BoardInfo changes
    private static NativeHashMap<SubBoardId, SectorsMask> _subBoardSectorsToQueryForSummariesFromBackend; // FocusPoints resulting in SubBoardMasks summaries fetch requests that are waiting for those summaries during the next update loop. The first mask here simply captures the intents of those FocusPoints. See the code for more info.
    private static NativeHashMap<SubBoardId, SectorsMask> _subBoardSectorsCurrentlyQueryingBackendFor; // Tracks the sectors we are currently fetching the summaries of at any given moment
    /// <summary>
    /// Scratch map shared by Update and the public RequestForSectors; each clears it before use.
    /// </summary>
    private static NativeHashMap<SubBoardId, SectorsMask> _tmpMapFromSubBoardIdsToSectorMasks;
    private static NativeHashMap<SubBoardId, SectorsMask> _successfullyFetchedSummaryMasks; // Tracks the maps for which we have already gotten summaries, so that we don't need to query for them again
    private static NativeList<SubBoardMask> _subBoardRegionsToCheckForLoading;
    /// <summary>
    /// Time.time after which the next summary batch may be sent.
    /// </summary>
    private static float _nextSectorQueryTime;

    #endregion

    /// <summary>
    /// Unsubscribing first keeps a single handler if setup runs more than once. All native
    /// containers are allocated Persistent and live until OnInstanceDestroy.
    /// </summary>
    protected override void OnSetupInternals()
    {
        BoardSessionManager.OnCurrentBoardChanged -= OnCurrentBoardChanged;
        BoardSessionManager.OnCurrentBoardChanged += OnCurrentBoardChanged;

        _focusPoints = new NativeList<FocusPoint>(16, Allocator.Persistent);
        _idsOfSubBoardsWeAreCurrentlyQueryingBackendForTheSectorsMasks = new NativeHashMap<SubBoardId, SectorsMask>(16, Allocator.Persistent);
        _subBoardSectorsToQueryForSummariesFromBackend = new NativeHashMap<SubBoardId, SectorsMask>(16, Allocator.Persistent);
        _subBoardSectorsCurrentlyQueryingBackendFor = new NativeHashMap<SubBoardId, SectorsMask>(16, Allocator.Persistent);
        _tmpMapFromSubBoardIdsToSectorMasks = new NativeHashMap<SubBoardId, SectorsMask>(8, Allocator.Persistent);
        _successfullyFetchedSummaryMasks = new NativeHashMap<SubBoardId, SectorsMask>(64, Allocator.Persistent);
        _subBoardRegionsToCheckForLoading = new NativeList<SubBoardMask>(8, Allocator.Persistent);
    }

    /// <summary>
    /// Resetting _focusPoints to default makes IsFocusHandleValid fail its IsCreated check
    /// afterwards.
    /// </summary>
    protected override void OnInstanceDestroy()
    {
        _idsOfSubBoardsWeAreCurrentlyQueryingBackendForTheSectorsMasks.Dispose();
        _subBoardSectorsToQueryForSummariesFromBackend.Dispose();
        _subBoardSectorsCurrentlyQueryingBackendFor.Dispose();
        _tmpMapFromSubBoardIdsToSectorMasks.Dispose();
        _successfullyFetchedSummaryMasks.Dispose();
        _subBoardRegionsToCheckForLoading.Dispose();
        _focusPoints.Dispose();
        _focusPoints = default;
    }

    /// <summary>
    /// With no board, resetting _boardInfo makes Update idle and all tracking is dropped. With a
    /// board, the new info is taken and every focus point is rescanned. Responses for the previous
    /// board are filtered out by their board-id checks.
    /// </summary>
    private static void OnCurrentBoardChanged()
    {
        if(BoardSessionManager.Board == null)
        {
            _boardInfo = default;
            _idsOfSubBoardsWeAreCurrentlyQueryingBackendForTheSectorsMasks.Clear();
            _subBoardSectorsToQueryForSummariesFromBackend.Clear();
            _subBoardSectorsCurrentlyQueryingBackendFor.Clear();
            _tmpMapFromSubBoardIdsToSectorMasks.Clear();
            _subBoardRegionsToCheckForLoading.Clear();
            _successfullyFetchedSummaryMasks.Clear();
            _summaries.Clear();
            _pendingDownloads.Clear();

            // Only releases the download objects from their slots.
            for(int i = 0; i < _ongoingDownloads.Length; i++)
                _ongoingDownloads[i] = null;
            Debug.LogWarning("SectorDownloadManager: must implement clear of _loadingSectors");

            return;
        }

        _boardInfo = BoardSessionManager.CurrentBoardInfo;
        ForceAllFocusPointsToBeConsideredChanged();
    }

    #region Update

    /// <summary>
    /// Per frame: expand changed focus points into mask requests, send throttled summary requests,
    /// advance downloads, then finish file reads.
    /// </summary>
    private void Update()
    {
        // Don't do a thing if we are currently not supposed to be in a board
        if(_boardInfo.Id == default)
            return;

        // Because of the short-circuit, a forced frame skips the position scan. Moved points are
        // still caught on a later frame, since their LastPosition has not been updated.
        if(_forceFocusPointsUpdate || ScanFocusPointsForChanges())
        {
            _forceFocusPointsUpdate = false;

            _tmpMapFromSubBoardIdsToSectorMasks.Clear();
            ScanForSubBoardsWeNeedToQueryTheBackendForTheSectorMasksOf(_tmpMapFromSubBoardIdsToSectorMasks);
            MaybeRequestBackendForSubBoardMasks(_tmpMapFromSubBoardIdsToSectorMasks);
        }

        // For example, at Time.time 10.2 the next batch may go out after 11.2.
        if(Time.time > _nextSectorQueryTime)
        {
            _nextSectorQueryTime = Time.time + SECTOR_QUERY_FREQUENCY;
            RequestSectorSummariesFromBackend();
        }

        // Refills only when a slot was empty when the pass reached it. A slot freed during this
        // pass is refilled on the next frame.
        if(UpdateOngoingSectorDownloads())
            EnqueueNewDownloads();

        UpdateOngoingSectorFileLoads();
    }

    /// <summary>
    /// Explicit request for sectors of one sub-board, run through the same path as focus-point
    /// requests; it does nothing without an instance.
    /// </summary>
    public static void RequestForSectors(SubBoardId subBoardId, SectorsMask mask)
    {
        if(!SimpleSingletonBehaviour<SectorDownloadManager>.HasInstance)
            return;

        _tmpMapFromSubBoardIdsToSectorMasks.Clear();
        RequestForSectors(subBoardId, mask, _tmpMapFromSubBoardIdsToSectorMasks);
        SimpleSingletonBehaviour<SectorDownloadManager>.Instance.MaybeRequestBackendForSubBoardMasks(_tmpMapFromSubBoardIdsToSectorMasks);
    }

    #endregion

    #region FocusPoints

    /// <summary>
    /// Reuses the first unregistered slot, returning that slot's current version, or else appends a
    /// slot with version 0. Bounds use the unclamped BaseBoardZoneCoordToInfo, while
    /// ScanFocusPointsForChanges uses the clamped variant. For example, pos.x 1000 with range 256
    /// gives a box from 744 to 1256 on x.
    /// </summary>
    public static FocusHandle RegisterFocusPoint(object owner, float3 pos, float range = DEFAULT_FOCUS_POINT_RANGE)
    {
        int count = _focusPoints.Length;

        // Subtracting a float from a float3 applies it to every component.
        short3 minZoneCoord = BoardMath.PosToZoneCoord(pos - range);
        short3 maxZoneCoord = BoardMath.PosToZoneCoord(pos + range);

        BoardMath.BaseBoardZoneCoordToInfo(minZoneCoord, out SubBoardId minSubBoardId, out SectorId minSectorId, out SubSectorId _);
        BoardMath.BaseBoardZoneCoordToInfo(maxZoneCoord, out SubBoardId maxSubBoardId, out SectorId maxSectorId, out _);
        // Set before the search so that both the reuse path and the append path force a rescan.
        _forceFocusPointsUpdate = true;

        for(int i = 0; i < count; i++)
        {
            ref var point = ref _focusPoints.ElementRef(i);
            if(!point.IsRegistered)
            {
                point.IsRegistered = true;
                point.Position = pos;
                point.Range = range;
                point.MinSubBoardId = minSubBoardId;
                point.MinSectorId = minSectorId;
                point.MaxSubBoardId = maxSubBoardId;
                point.MaxSectorId = maxSectorId;
                point.HasChanged = true;
                return new FocusHandle((ushort) i, point.RegisteredVersion);
            }
        }

        // The slot index must fit in a ushort.
        var newHandle = new FocusHandle((ushort) count, 0);

        _focusPoints.Add(new FocusPoint
        {
            IsRegistered = true,
            Position = pos,
            Range = range,
            MinSubBoardId = minSubBoardId,
            MinSectorId = minSectorId,
            MaxSubBoardId = maxSubBoardId,
            MaxSectorId = maxSectorId,
            HasChanged = true,
            RegisteredVersion = 0
        });

        return newHandle;
    }

    /// <summary>
    /// Valid only while the list exists, the index is in range and the version matches the slot's
    /// current version.
    /// </summary>
    private static bool IsFocusHandleValid(FocusHandle handle)
    {
        return _focusPoints.IsCreated && handle.Value < _focusPoints.Length && handle.Version == _focusPoints[handle.Value].RegisteredVersion;
    }

    /// <summary>
    /// Bumping the version invalidates outstanding handles. Setting LastPosition to Position and
    /// clearing HasChanged keeps the free slot out of later scans.
    /// </summary>
    public static void UnregisterFocusPoint(FocusHandle handle)
    {
        if(IsFocusHandleValid(handle))
        {
            ref var point = ref _focusPoints.ElementRef(handle.Value);
            point.RegisteredVersion++;
            point.IsRegistered = false;
            point.LastPosition = point.Position;
            point.HasChanged = false;
            // Checked after the increment, so a slot can be unregistered 65534 times before this
            // assertion fires.
            BDebug.AssertHard(point.RegisteredVersion != ushort.MaxValue, "SectorDownloadManager: Holy shit, we actually ran out of focus handle indices");
        }
    }

    private static void ForceAllFocusPointsToBeConsideredChanged()
    {
        var count = _focusPoints.Length;
        for(var i = 0; i < count; i++)
        {
            ref var fp = ref _focusPoints.ElementRef(i);
            fp.HasChanged = true;
        }
        _forceFocusPointsUpdate = true;
    }

    /// <summary>
    /// Only stores the position; bounds are recomputed by the next Update's scan.
    /// </summary>
    public static void UpdateFocusPoint(FocusHandle handle, float3 position)
    {
        if(IsFocusHandleValid(handle))
            _focusPoints.ElementRef(handle.Value).Position = position;
    }

    /// <summary>
    /// Recomputes bounds only for points whose position moved, and flags HasChanged only when a
    /// corner lands in a different sub-board or sector. Movement within the same sectors therefore
    /// triggers no requests. Returns whether any point changed.
    /// </summary>
    private static bool ScanFocusPointsForChanges()
    {
        bool changed = false;

        var count = _focusPoints.Length;
        for(var i = 0; i < count; i++)
        {
            ref var fp = ref _focusPoints.ElementRef(i);
            if(!fp.Position.Equals(fp.LastPosition))
            {
                fp.LastPosition = fp.Position;

                short3 minCoord = BoardMath.PosToZoneCoord(fp.Position - fp.Range);
                short3 maxCoord = BoardMath.PosToZoneCoord(fp.Position + fp.Range);

                BoardMath.ClampedBaseBoardZoneCoordToInfo(minCoord, out SubBoardId minSubBoardId, out SectorId minSectorId, out SubSectorId _);
                BoardMath.ClampedBaseBoardZoneCoordToInfo(maxCoord, out SubBoardId maxSubBoardId, out SectorId maxSectorId, out _);

                if(fp.MinSubBoardId != minSubBoardId || fp.MinSectorId != minSectorId || fp.MaxSubBoardId != maxSubBoardId || fp.MaxSectorId != maxSectorId)
                {
                    fp.MinSubBoardId = minSubBoardId;
                    fp.MinSectorId = minSectorId;
                    fp.MaxSubBoardId = maxSubBoardId;
                    fp.MaxSectorId = maxSectorId;
                    fp.HasChanged = true;
                    changed = true;
                }
            }
        }

        return changed;
    }

    /// <summary>
    /// For each changed point, visits every sub-board between the min and max sub-board coords and
    /// builds that sub-board's sector mask. Along each axis, the first sub-board uses the first
    /// mask from MakeSectorMasks*, the last uses the last mask, and when they coincide both are
    /// ANDed. Inner sub-boards use Full. The three axis masks are then ANDed. For example, x
    /// spanning sub-boards 2..3 uses firstXMask at 2 and lastXMask at 3.
    /// </summary>
    private static void ScanForSubBoardsWeNeedToQueryTheBackendForTheSectorMasksOf(NativeHashMap<SubBoardId, SectorsMask> tmpNeedToQuery)
    {
        var count = _focusPoints.Length;
        for(var i = 0; i < count; i++)
        {
            ref var fp = ref _focusPoints.ElementRef(i);
            if(!fp.HasChanged)
                continue;

            fp.HasChanged = false;

            byte3 minSubBoardCoord = fp.MinSubBoardId.ToCoord();
            byte3 maxSubBoardCoord = fp.MaxSubBoardId.ToCoord();
            byte3 minSectorCoord = fp.MinSectorId.ToCoord();
            byte3 maxSectorCoord = fp.MaxSectorId.ToCoord();

            var (firstXMask, lastXMask) = BoardMath.MakeSectorMasksX(minSectorCoord.x, maxSectorCoord.x);
            var (firstYMask, lastYMask) = BoardMath.MakeSectorMasksY(minSectorCoord.y, maxSectorCoord.y);
            var (firstZMask, lastZMask) = BoardMath.MakeSectorMasksZ(minSectorCoord.z, maxSectorCoord.z);

            for(byte z = minSubBoardCoord.z; z <= maxSubBoardCoord.z; z++)
            {
                // Z is decided in the outer loop and reused for every y and x inside it.
                var zMask = z == minSubBoardCoord.z ? firstZMask : SectorsMask.Full;
                if(z == maxSubBoardCoord.z)
                    zMask &= lastZMask;

                for(byte y = minSubBoardCoord.y; y <= maxSubBoardCoord.y; y++)
                {
                    var yMask = y == minSubBoardCoord.y ? firstYMask : SectorsMask.Full;
                    if(y == maxSubBoardCoord.y)
                        yMask &= lastYMask;

                    for(byte x = minSubBoardCoord.x; x <= maxSubBoardCoord.x; x++)
                    {
                        var xMask = x == minSubBoardCoord.x ? firstXMask : SectorsMask.Full;
                        if(x == maxSubBoardCoord.x)
                            xMask &= lastXMask;

                        // Only sectors selected on all three axes remain.
                        var sectorsMask = xMask & yMask & zMask;
                        RequestForSectors(new SubBoardId(x, y, z), sectorsMask, tmpNeedToQuery);
                    }
                }
            }
        }
    }

    #endregion

    #region QueuingSectorFetches

    /// <summary>
    /// Drops sectors already loaded. If the sub-board's backend mask is known, the request goes
    /// straight to summary queuing. If a mask request for the sub-board is already in flight, the
    /// mask is merged into that entry so the response covers it. Otherwise it accumulates in
    /// toQuery for one batched mask request.
    /// </summary>
    private static void RequestForSectors(SubBoardId subBoardId, SectorsMask mask, NativeHashMap<SubBoardId, SectorsMask> toQuery)
    {
        mask = BoardSyncManager.RemoveLoadedSectorsFromMask(subBoardId, mask);
        if(mask.IsEmpty)
            return;

        if(BoardSyncManager.SubBoardExistedOnBackend(subBoardId))
        {
            MaybeQueryForSummaries(subBoardId, mask);
            return;
        }

        if(_idsOfSubBoardsWeAreCurrentlyQueryingBackendForTheSectorsMasks.ContainsKey(subBoardId))
        {
            _idsOfSubBoardsWeAreCurrentlyQueryingBackendForTheSectorsMasks[subBoardId] |= mask;
            return;
        }

        toQuery[subBoardId] = toQuery.GetOrDefault(subBoardId, default) | mask;
    }

    /// <summary>
    /// Union of sectors whose summaries are in flight and sectors already fetched; a missing entry
    /// contributes default(SectorsMask).
    /// </summary>
    private static SectorsMask MaskOfSectorsWeDontNeedToStartNewFetchOfSummariesOf(SubBoardId subBoardId)
    {
        _subBoardSectorsCurrentlyQueryingBackendFor.TryGetValue(subBoardId, out var maskOfSectorsQueryingBackendFor);
        _successfullyFetchedSummaryMasks.TryGetValue(subBoardId, out var maskOfSectorsWeAlreadyHaveSummaryOf);

        return maskOfSectorsQueryingBackendFor | maskOfSectorsWeAlreadyHaveSummaryOf;
    }

    /// <summary>
    /// Keeps only sectors the backend mask contains and that are neither in flight nor fetched. For
    /// example, mask 1110, backend 0110 and fetched 0010 leave 0100. Results accumulate until the
    /// next throttled RequestSectorSummariesFromBackend.
    /// </summary>
    private static void MaybeQueryForSummaries(SubBoardId subBoardId, SectorsMask mask)
    {
        BoardSyncManager.TryGetLocalCopyOfBackendSubBoardSectorMasks(subBoardId, out var backendSectorsMask);

        var maskOfSectorsWeWantSummaryOf = ~MaskOfSectorsWeDontNeedToStartNewFetchOfSummariesOf(subBoardId);

        var desiredSectors = mask & backendSectorsMask & maskOfSectorsWeWantSummaryOf;
        if(!desiredSectors.IsEmpty)
            _subBoardSectorsToQueryForSummariesFromBackend[subBoardId] = _subBoardSectorsToQueryForSummariesFromBackend.GetOrDefault(subBoardId, default) | desiredSectors;
    }

    #endregion

    #region QueuingBackendRequests

    /// <summary>
    /// Sends one request covering every key in toQuery, then records each key's mask as in flight.
    /// RequestForSectors only adds keys that are absent from the in-flight map, so Add meets no
    /// existing key.
    /// </summary>
    private void MaybeRequestBackendForSubBoardMasks(NativeHashMap<SubBoardId, SectorsMask> toQuery)
    {
        if(toQuery.IsEmpty)
            return;

        // Construct a backend request for sector masks in all the intended subBoards
        (NativeArray<SubBoardId> keysArr, NativeArray<SectorsMask> valuesArr) = toQuery.GetKeyValueArrays(Allocator.Temp);
        var subarraysIds = keysArr;
        var maskArrs = valuesArr;

        RequestSubBoardMasksFromBackend(_boardInfo.Id, subarraysIds);

        {
            var count = subarraysIds.Length;
            for(var i = 0; i < count; i++)
            {
                var key = subarraysIds[i];
                var value = maskArrs[i];
                _idsOfSubBoardsWeAreCurrentlyQueryingBackendForTheSectorsMasks.Add(key, value);
            }
        }
    }

    /// <summary>
    /// SubBoardId is reinterpreted as ushort, so it must be 16 bits wide. The board id is captured
    /// so that a late response for another board is ignored.
    /// </summary>
    private void RequestSubBoardMasksFromBackend(BoardGuid boardId, NativeArray<SubBoardId> subBoardIds)
    {
        var subBoardIdsArr = subBoardIds.Reinterpret<ushort>().ToArray();
        int retries = 3;
        Api3.GetSubBoardSectorMasks0(subBoardIdsArr,
            resp =>
            {
                if(boardId != _boardInfo.Id)
                    return;

                if(resp.ResCode == 0)
                {
                    // Masks are read by the same index as the requested ids.
                    long[] masksArr = resp.Masks;

                    var count = subBoardIdsArr.Length;
                    for(var i = 0; i < count; i++)
                    {
                        var subBoardId = new SubBoardId(subBoardIdsArr[i]);
                        var sectorsMask = new SectorsMask(masksArr[i]);

                        BoardSyncManager.TryAddBackendSubBoardSectorMask(subBoardId, sectorsMask);

                        // The stored mask includes anything merged in by RequestForSectors while
                        // the request was pending.
                        var maskRequested = _idsOfSubBoardsWeAreCurrentlyQueryingBackendForTheSectorsMasks[subBoardId];
                        _idsOfSubBoardsWeAreCurrentlyQueryingBackendForTheSectorsMasks.Remove(subBoardId);

                        // Sectors loaded while the request was pending are not asked for again.
                        maskRequested = BoardSyncManager.RemoveLoadedSectorsFromMask(subBoardId, maskRequested);

                        if(!maskRequested.IsEmpty)
                            MaybeQueryForSummaries(subBoardId, maskRequested);
                    }

                    // We don't care about the masks we expected but did not receive in response
                    // Optionally we could have a "masks that did not exist on the backend" list that we never queried for again
                }
                else
                {
                    // A nonzero ResCode takes the whole session inactive, and the code is included
                    // in the message.
                    BoardSessionManager.ErrorAndSwitchToInactive($"Sorry, the backend has reported an error while trying to fetch sections of the board." +
                                                                 $"We will be making this process more graceful but for now we have to flee to safer climbs.\n" +
                                                                 $"If this persists for a particular board then please reach out to us on Github, Discord, or by email so we can get this fixed.\n" +
                                                                 $"Thanks\n\n ResponseCode=m{resp.ResCode}");
                }
            },
            e =>
            {
                // Keeps the preset code if reporting throws, so the switch to inactive still
                // happens.
                string errorCode = "-687";
                try { errorCode = AppStateManager.ReportError($"{e}"); } catch { }

                BoardSessionManager.ErrorAndSwitchToInactive($"Our apologies, the fetch of a section of the board has failed." +
                                                             $"We will be making this process more graceful but for now we have to drop out of this board.\n" +
                                                             $"If this persists then please reach out to us on Github, Discord, or by email so we can get this fixed.\n" +
                                                             $"Thanks\n\nErrorCode={errorCode}");
            },
            we => --retries != 0,
            15f);
    }

    #endregion

    #region BackendCommunication

    /// <summary>
    /// Strips sectors already in flight from each queued mask, sends one batched request and marks
    /// the rest in flight. For example, in flight 0011 with wanted 0110 sends 0100 and leaves 0111
    /// in flight. The response registers and loads each summary, then removes the requested bits
    /// from the in-flight map.
    /// </summary>
    private static void RequestSectorSummariesFromBackend()
    {
        if(_subBoardSectorsToQueryForSummariesFromBackend.IsEmpty)
            return;

        (NativeArray<SubBoardId> subBoardIds, NativeArray<SectorsMask> masks) = _subBoardSectorsToQueryForSummariesFromBackend.GetKeyValueArrays(Allocator.Temp);
        var count = subBoardIds.Length;

        using var reqSubBoardIds = new NativeList<ushort>(count, Allocator.Temp);
        using var reqSectorMasks = new NativeList<long>(count, Allocator.Temp);

        for(var i = 0; i < count; i++)
        {
            var subBoardId = subBoardIds[i];
            var wantedMask = masks[i];
            var maskToRequest = _subBoardSectorsCurrentlyQueryingBackendFor.TryGetValue(subBoardId, out var maskAlreadyQuerying) ? wantedMask & ~maskAlreadyQuerying : wantedMask;
            if(maskToRequest.IsEmpty)
                continue;

            reqSubBoardIds.Add((ushort) subBoardId);
            // The double cast keeps all 64 bits unchanged on the way to a signed long.
            reqSectorMasks.Add((long) (ulong) maskToRequest);
            _subBoardSectorsCurrentlyQueryingBackendFor[subBoardId] = maskAlreadyQuerying | maskToRequest;
        }

        // Returning here skips the Clear at the end, so the queued entries remain for the next
        // tick.
        if(reqSubBoardIds.IsEmpty)
            return;

        // Managed copies are captured by the callbacks; the Temp lists are disposed by using at
        // method end.
        var reqSectorMasksArr = reqSectorMasks.ToArray();
        var reqSubBoardIdsArr = reqSubBoardIds.ToArray();
        var boardId = _boardInfo.Id;
        int retries = 3;
        Api3.GetSubBoardSectorSummaries0(reqSectorMasksArr, reqSubBoardIdsArr,
            resp =>
            {
                // The response is dropped if the board changed while the request was in flight.
                if(boardId != _boardInfo.Id)
                    return;

                if(resp.ResCode == 0)
                {
                    Api3SectorSummary0[] summaries = resp.Summaries;
                    var summaryCount = summaries.Length;
                    for(var i = 0; i < summaryCount; i++)
                    {
                        var summary = summaries[i];
                        RegisterSectorSummary(new SubBoardSectorId(summary.SubBoardSectorId), summary);
                        LoadOrEnqueueSector(summary);
                    }

                    // Requested sectors with no summary in the response still leave the in-flight
                    // map. They are not added to the fetched mask, so a later request may ask for
                    // them again.
                    for(var i = 0; i < reqSectorMasksArr.Length; i++)
                    {
                        var subBoardId = new SubBoardId(reqSubBoardIdsArr[i]);
                        var requestedMask = new SectorsMask(reqSectorMasksArr[i]);
                        var remainingMask = _subBoardSectorsCurrentlyQueryingBackendFor[subBoardId] & ~requestedMask;
                        if(remainingMask.IsEmpty)
                            _subBoardSectorsCurrentlyQueryingBackendFor.Remove(subBoardId);
                        else
                            _subBoardSectorsCurrentlyQueryingBackendFor[subBoardId] = remainingMask;
                    }
                }
                else
                {
                    BoardSessionManager.ErrorAndSwitchToInactive($"Sorry, the backend has reported an error while trying to fetch sections of the board." +
                                                                 $"We will be making this process more graceful but for now we have to flee to safer climbs.\n" +
                                                                 $"If this persists for a particular board then please reach out to us on Github, Discord, or by email so we can get this fixed.\n" +
                                                                 $"Thanks\n\n ResponseCode=s{resp.ResCode}");
                }
            },
            e =>
            {
                string errorCode = "-687";
                try { errorCode = AppStateManager.ReportError($"{e}"); } catch { }

                BoardSessionManager.ErrorAndSwitchToInactive($"Our apologies, the fetch of a section of the board has failed." +
                                                             $"We will be making this process more graceful but for now we have to drop out of this board.\n" +
                                                             $"If this persists then please reach out to us on Github, Discord, or by email so we can get this fixed.\n" +
                                                             $"Thanks\n\nErrorCode={errorCode}");
            },
            we => --retries != 0,
            15f);

        // Runs right after the send, leaving only entries added later for the next tick.
        _subBoardSectorsToQueryForSummariesFromBackend.Clear();
    }

    /// <summary>
    /// Marks the sector fetched so MaybeQueryForSummaries skips it from now on, then stores the
    /// summary.
    /// </summary>
    private static void RegisterSectorSummary(SubBoardSectorId id, Api3SectorSummary0 summary)
    {
        _successfullyFetchedSummaryMasks.TryGetValue(id.SubBoardId, out var maskOfSectorsWeAlreadyHaveSummaryOf);
        _successfullyFetchedSummaryMasks[id.SubBoardId] = maskOfSectorsWeAlreadyHaveSummaryOf | BoardMath.MakeSectorMaskForSingleSector(id.SectorId);

        if(_summaries.ContainsKey(id))
            Debug.Log($"{nameof(SectorDownloadManager)}: Surprisingly we received a new summary for {id}");

        _summaries[id] = summary;
    }

    /// <summary>
    /// Cached files are named by their MD5 in the board's sectors directory, so a file counts as
    /// cached when that name exists. A null URL means the sector has no such file, and that path
    /// stays null. If every needed file exists, reading starts now; otherwise the whole sector goes
    /// to pending downloads.
    /// </summary>
    private static void LoadOrEnqueueSector(Api3SectorSummary0 summary)
    {
        var sectorsDir = SectorUploadManager.EnsureAndGetSectorsDir(_boardInfo);
        var subBoardSectorId = new SubBoardSectorId(summary.SubBoardSectorId);
        var persistMd5 = new MD5(summary.PersistFileChecksum.Data);
        var additiveMd5 = new MD5(summary.AdditiveFileChecksum.Data);
        var persistPath = summary.PersistFileUrl == null ? null : Path.Combine(sectorsDir, persistMd5.ToString());
        var additivePath = summary.AdditiveFileUrl == null ? null : Path.Combine(sectorsDir, additiveMd5.ToString());
        if(persistPath == null || File.Exists(persistPath))
        {
            if(additivePath == null || File.Exists(additivePath))
            {
                StartLoadingSectorFile(_boardInfo.Id, subBoardSectorId, persistPath, additivePath);
                return;
            }
        }

        _pendingDownloads.Add(new PendingDownload(_boardInfo, subBoardSectorId, persistMd5, summary.PersistFileUrl, persistPath, additiveMd5, summary.AdditiveFileUrl, additivePath));
    }

    /// <summary>
    /// Fills each empty slot from the end of the pending list and stops once the list is empty.
    /// </summary>
    private static void EnqueueNewDownloads()
    {
        if(_pendingDownloads.Count == 0)
            return;

        for(var i = 0; i < MAX_CONCURRENT_DOWNLOADS_COUNT; i++)
        {
            if(_ongoingDownloads[i] != null)
                continue;

            var lastIndex = _pendingDownloads.Count - 1;
            var p = _pendingDownloads[lastIndex];
            // On the last index this is a plain removal.
            _pendingDownloads.RemoveAtSwapBack(lastIndex);
            _ongoingDownloads[i] = new DownloadSectorFromBackend(p, true);
            if(_pendingDownloads.Count == 0)
                break;
        }
    }

    /// <summary>
    /// Advances each running download once per frame. A completed download frees its slot, then
    /// either starts reading its destination files or marks the sector with DownloadFailure.
    /// Returns true if any slot was found empty.
    /// </summary>
    private static bool UpdateOngoingSectorDownloads()
    {
        bool lookForMoreDownloads = false;
        for(var i = 0; i < MAX_CONCURRENT_DOWNLOADS_COUNT; i++)
        {
            var download = _ongoingDownloads[i];
            if(download == null)
            {
                lookForMoreDownloads = true;
                continue;
            }

            download.Update();
            if(!download.HasCompleted)
                continue;

            if(download.HasSucceeded)
            {
                _ongoingDownloads[i] = null;
                StartLoadingSectorFile(download.BoardInfo.Id, download.SubBoardSectorId, download.DestinationPersistPath, download.DestinationAdditivePath);
            }
            else
            {
                _ongoingDownloads[i] = null;
                PhotonSimpleSingletonBehaviour<BoardSyncManager>.Instance.MarkSectorAsFailedToLoad(download.SubBoardSectorId, SectorLoadFailureReason.DownloadFailure);
            }
        }

        return lookForMoreDownloads;
    }

    /// <summary>
    /// Walks backwards because RemoveAtSwapBack moves the last entry into slot i, which has already
    /// been visited. Each finished sector is removed, then either deserialized into the board or
    /// marked failed. Its data buffers are disposed afterwards either way.
    /// </summary>
    private static void UpdateOngoingSectorFileLoads()
    {
        for(var i = _loadingSectors.Count - 1; i >= 0; i--)
        {
            if(_loadingSectors[i].InProgress)
                continue;
            var sector = _loadingSectors[i];
            var persistedRead = sector.PersistRead;
            var additiveRead = sector.AdditiveRead;
            _loadingSectors.RemoveAtSwapBack(i);

            if(sector.Succeeded)
            {
                var boardId = sector.BoardId;
                var id = sector.Id;
                // Read commands are freed now, and the data buffers at the end of the iteration.
                persistedRead?.DisposeAllExceptData();
                additiveRead?.DisposeAllExceptData();

                // The user could have switched away from the board the sector loaded
                if(boardId == _boardInfo.Id)
                {
                    var changes = Board.ChangeKind.None;
                    bool parsingError = false;

                    if(persistedRead != null)
                    {
                        // Returns an uncreated list when decompression fails.
                        NativeList<byte> persistSectorData = DecompressData(persistedRead.Data);
                        if(persistSectorData.IsCreated)
                        {
                            _reader.Reset(persistSectorData, 0);
                            // The header is skipped, and the bool after it says which kind of file
                            // this is.
                            Sector.DeserializeSectorHeaderAndAdvance(_reader, out _);

                            _reader.Read<bool>(out bool isAdditive);
                            if(isAdditive)
                                throw new Exception("File was written for additive, but loaded as full");
                            // When an additive file follows, the persist pass excludes what the
                            // additive file will provide.
                            changes = BoardSessionManager.Board.DeserializePersistedSectorIntoBoard(id, _reader, additiveRead != null ? Board.DeserializeApproach.ExcludeThingsThatWillBeInAnAdditiveFile : Board.DeserializeApproach.ApplyAll);
                            persistSectorData.Dispose();
                        }
                        else
                        {
                            PhotonSimpleSingletonBehaviour<BoardSyncManager>.Instance.MarkSectorAsFailedToLoad(sector.Id, SectorLoadFailureReason.DecompressFailure);
                            parsingError = true;
                        }
                    }

                    // The additive file is skipped once the persist file failed.
                    if(!parsingError && additiveRead != null)
                    {
                        var additiveSectorData = DecompressData(additiveRead.Data);
                        if(additiveSectorData.IsCreated)
                        {
                            _reader.Reset(additiveSectorData, 0);
                            Sector.DeserializeSectorHeaderAndAdvance(_reader, out _);
                            _reader.Read(out bool isAdditive);
                            if(!isAdditive)
                                throw new Exception("File was written for full persist, but loaded as additive");
                            Board.DeserializeApproach approach = Board.DeserializeApproach.ApplyAdditively;
                            changes = BoardSessionManager.Board.DeserializePersistedSectorIntoBoard(id, _reader, approach);
                            additiveSectorData.Dispose();
                        }
                        else
                        {
                            parsingError = true;
                            PhotonSimpleSingletonBehaviour<BoardSyncManager>.Instance.MarkSectorAsFailedToLoad(sector.Id, SectorLoadFailureReason.DecompressFailure);
                        }
                    }

                    // The area is marked loaded only when every present file parsed, and changes
                    // are reported only when there are some.
                    if(!parsingError)
                    {
                        BoardSyncManager.MarkAreaLoaded(id);
                        if(changes != Board.ChangeKind.None)
                            PhotonSimpleSingletonBehaviour<BoardSyncManager>.Instance.MarkAreaModifiedOrEnqueueIfNotLoaded(id, changes);
                    }
                }
            }
            else
            {
                // Deleting the cached files means a later attempt will download them again instead
                // of rereading them.
                if(sector.PersistRead != null)
                    TryDeleteFile(sector.PersistRead.Path);
                if(sector.AdditiveRead != null)
                    TryDeleteFile(sector.AdditiveRead.Path);
                PhotonSimpleSingletonBehaviour<BoardSyncManager>.Instance.MarkSectorAsFailedToLoad(sector.Id, SectorLoadFailureReason.ReadFailure);
            }

            // Safe after DisposeAllExceptData, because each dispose checks IsCreated first.
            persistedRead?.DisposeAll();
            additiveRead?.DisposeAll();
        }
    }

    #endregion

    #region HelperFunctions

    /// <summary>
    /// Returns true when the file is absent or deleted, and false only if File.Delete throws.
    /// </summary>
    private static bool TryDeleteFile(string path)
    {
        if(File.Exists(path))
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Reads the result struct that DecompressSectorDataJob wrote into the first bytes of the temp
    /// buffer.
    /// </summary>
    private static unsafe MiniZ.CompressResult ReadCompressionResultFromBuffer(in NativeArray<byte> resultBuffer)
    {
        return *(MiniZ.CompressResult*) resultBuffer.GetUnsafeReadOnlyPtr();
    }

    /// <summary>
    /// The output list starts at the compressed length and MiniZ grows it as needed. The job runs
    /// synchronously on the calling thread via Run. On any status other than OK the list is
    /// disposed and default is returned, which callers detect through IsCreated. On success the
    /// caller owns and must dispose the list.
    /// </summary>
    private static NativeList<byte> DecompressData(NativeArray<byte> compressedData)
    {
        var decompressedData = new NativeList<byte>(compressedData.Length, Allocator.Persistent);

        using var tempBuffer = MiniZ.MakeDecompressTempBuffer(Allocator.Persistent);
        DecompressSectorDataJob.Create(compressedData, decompressedData, tempBuffer).Run();

        if(ReadCompressionResultFromBuffer(tempBuffer).Status != MiniZ.CompressResult.OK)
        {
            decompressedData.Dispose();
            return default;
        }

        return decompressedData;
    }

    /// <summary>
    /// A null path gives a null read for that file. The pair is tracked in _loadingSectors until
    /// UpdateOngoingSectorFileLoads sees it finish.
    /// </summary>
    private static void StartLoadingSectorFile(BoardGuid boardId, SubBoardSectorId id, string persistPath, string additivePath)
    {
        var persistedRead = PrepForRead(persistPath);
        var additiveRead = PrepForRead(additivePath);

        _loadingSectors.Add(new LoadingSector(boardId, id, persistedRead, additiveRead));
    }

    /// <summary>
    /// Returns null for a null or blank path. FileInfo.Length throws if the file does not exist.
    /// The buffer size is the whole file, read in a single command from offset 0.
    /// </summary>
    private static unsafe OngoingSectorFileRead PrepForRead(string path)
    {
        if(string.IsNullOrWhiteSpace(path))
            return null;

        var info = new FileInfo(path);
        var sizeBytes = info.Length;
        int sizeInt = (int) sizeBytes;
        var buffer = new NativeArray<byte>(sizeInt, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        var readCommand = new NativeArray<ReadCommand>(1, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        readCommand[0] = new ReadCommand
        {
            Buffer = buffer.GetUnsafePtr(),
            Offset = 0,
            Size = sizeInt,
        };
        // The command points into the buffer, so both must stay alive until the read completes;
        // OngoingSectorFileRead holds them for that time.
        var readHandle = StartReads(path, readCommand);

        return new OngoingSectorFileRead(path, readHandle, readCommand, buffer);
    }

    /// <summary>
    /// Passes the command array's pointer and length straight to AsyncReadManager.
    /// </summary>
    private static unsafe ReadHandle StartReads(string path, NativeArray<ReadCommand> readCommands)
    {
        return AsyncReadManager.Read(path, (ReadCommand*) readCommands.GetUnsafePtr(), (uint) readCommands.Length);
    }

    #endregion

    /// <summary>
    /// Carries the MiniZ input, output and scratch buffer into a job.
    /// </summary>
    private struct DecompressSectorDataJob : IJob
    {
        private NativeArray<byte> _compressedData;
        private NativeList<byte> _decompressedData;
        private NativeArray<byte> _tempBuffer;

        public static DecompressSectorDataJob Create(NativeArray<byte> compressedData, NativeList<byte> decompressedData, NativeArray<byte> tempBuffer)
        {
            return new DecompressSectorDataJob
            {
                _compressedData = compressedData,
                _decompressedData = decompressedData,
                _tempBuffer = tempBuffer,
            };
        }

        /// <summary>
        /// Stores the result in the first bytes of the temp buffer, where
        /// ReadCompressionResultFromBuffer reads it after Run returns.
        /// </summary>
        public unsafe void Execute()
        {
            *((MiniZ.CompressResult*)_tempBuffer.GetUnsafePtr()) = MiniZ.Decompress(ref _compressedData, _decompressedData, ref _tempBuffer);
        }
    }
}
