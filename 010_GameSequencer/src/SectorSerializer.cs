/*
 * Builds one sector's save as a chain of Unity jobs. Collated zone data and a map of script state
 * messages arrive through Add. StartSerializing combines the collate job handles and schedules
 * writes of the header, zones, script state and extension into one byte list. A later job appends
 * an xxHash3 checksum, compresses with MiniZ and records the status and the MD5 of the compressed
 * bytes, and a last job writes the compressed list into the given directory. Calls go Add, then
 * StartSerializing, then Complete or polling HasCompleted, after which the result properties may
 * be read; Dispose frees every native buffer the instance owns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Bounce;
using Bounce.Unmanaged;
using static BrSerialize;
using DataModel;
using NetMiniZ;
using Spaghet.Runtime;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Profiling;
using Debug = UnityEngine.Debug;
using static Bounce.Unmanaged.NativeHelpers;

public class SectorSerializer : IDisposable, IZoneCollator
{
    // It's suboptimal we 'start' the serialization before we've collated all data
    // We should perhaps split the serialization into two separate serializations
    // and use an explicit intermediate memory buffer to collate into. (Could also be a win
    // since we don't have to schedule jobs per serialized zone).
    // FileStream natively accepts NativeArray, no need to write the collected data back to
    // managed memory first.

    private const int DEFAULT_STARTING_SAVE_BUFFER_SIZE = 524288;

    private readonly DataModel.SubBoardSectorId _subBoardSectorId;
    /// <summary>
    /// The instance owns this container once it is passed to Add; it stays default (not created)
    /// until then and is reset to default after being disposed or handed back.
    /// </summary>
    private NativeHashMap<QualifiedScriptId, StateMessage> _collectedScriptStateChanges;
    private readonly List<DataModel.Zone.CollatedZoneData> _zoneData = new(10);
    private NativeList<JobHandle> _collateJobHandles;
    /// <summary>
    /// Every zone collate handle combined into one; set in StartSerializing and used as the
    /// dependency of the first serialize job.
    /// </summary>
    private JobHandle _combinedCollateHandle;
    /// <summary>
    /// Uncompressed output, cleared at the start of each SerializeCollated and appended to by the
    /// jobs through a Writer.
    /// </summary>
    private NativeList<byte> _serializedData;
    private NativeList<byte> _compressedData;
    private NativeArray<byte> _tmpCompressBuffer;
    /// <summary>
    /// Single slot written by the compress job: the MiniZ status plus the MD5 of the compressed
    /// bytes, or a default hash when compression fails.
    /// </summary>
    private NativeArray<CompressStatusAndMd5HashPair> _result;
    private JobHandle _serializeHandle; // Completes with result in _result
    /// <summary>
    /// Set from StartSerializing until Complete; while set, zone Add and a second start fail their
    /// asserts.
    /// </summary>
    private bool _ongoing;

    public readonly int Format = 5;
    public bool FullPersist { get; }
    public ulong GlobalHistoryId { get; private set; }

    /// <summary>
    /// Also true before any start, because _ongoing is still false then.
    /// </summary>
    public bool HasCompleted => !_ongoing || _serializeHandle.IsCompleted;

    public bool CompletedSuccessfully
    {
        get
        {
            BDebug.AssertHard(HasCompleted, "SectorSerializer: CompletedSuccessfully called while serializing");
            // A status code of zero from the compress job counts as success.
            return _result[0].StatusCode == 0;
        }
    }

    /// <summary>
    /// Holds a default MD5 when compression failed; read it only after HasCompleted.
    /// </summary>
    public MD5 Md5Hash => _result[0].Md5Hash;

    /// <summary>
    /// Views the compressed list's bytes without a managed copy.
    /// </summary>
    public NativeArray<byte> CompressedData => _compressedData.AsArray();

    /// <summary>
    /// Hashes a single int and discards the result; runs once, before the type is first used.
    /// </summary>
    static unsafe SectorSerializer()
    {
        int warmup = 0;
        xxHash3.Hash128(&warmup, sizeof(int));
    }

    public SectorSerializer(Board board, DataModel.SubBoardSectorId subBoardSectorId, bool fullPersist)
    {
        _subBoardSectorId = subBoardSectorId;

        // All buffers are Persistent because they outlive the frame while jobs run; both byte
        // lists start with 524288 bytes (512 KiB) of capacity.
        _collateJobHandles = new NativeList<JobHandle>(12, Allocator.Persistent);
        _serializedData = new NativeList<byte>(DEFAULT_STARTING_SAVE_BUFFER_SIZE, Allocator.Persistent);
        _compressedData = new NativeList<byte>(DEFAULT_STARTING_SAVE_BUFFER_SIZE, Allocator.Persistent);
        _tmpCompressBuffer = MiniZ.MakeCompressionTempBuffer(Allocator.Persistent);
        _result = new NativeArray<CompressStatusAndMd5HashPair>(1, Allocator.Persistent);

        FullPersist = fullPersist;
        // Seeds GlobalHistoryId from the board; zone Add only overrides it while it still equals
        // ulong.MaxValue.
        GlobalHistoryId = board.MostRecentGlobalId;
    }

    public void Dispose()
    {
        // Waits for the job chain first so no running job still reads or writes the buffers freed
        // below.
        _serializeHandle.Complete();
        _collateJobHandles.Dispose();
        _serializedData.Dispose();
        _compressedData.Dispose();
        _tmpCompressBuffer.Dispose();
        _result.Dispose();
        for (int i = _zoneData.Count, j = 0; j < i; j++) _zoneData[j].Dispose();
        if (_collectedScriptStateChanges.IsCreated)
        {
            _collectedScriptStateChanges.Dispose();
            // Reset to default so a later Add, ReturnStateOnFailure or Dispose sees the map as not
            // created.
            _collectedScriptStateChanges = default;
        }
        _zoneData.Clear();
    }

    public void Add(DataModel.Zone.CollatedZoneData collatedZoneData)
    {
        BDebug.AssertHard(!_ongoing, "SectorSerializer: tried to add zone to ongoing serialize");
        BDebug.AssertHard(collatedZoneData.FullPersist == FullPersist,
            $"SectorSerializer: Serialize.{nameof(FullPersist)}={FullPersist} but collatedZoneData doesn't");
        if (GlobalHistoryId == ulong.MaxValue) GlobalHistoryId = collatedZoneData.GlobalHistoryId;
        _zoneData.Add(collatedZoneData);
        // The zone's collate handle is kept so StartSerializing can make serialization wait for
        // it.
        _collateJobHandles.Add(collatedZoneData.JobHandle);
    }

    // Called in main thread, hold ref to received container
    public void Add(NativeHashMap<QualifiedScriptId, StateMessage> messages)
    {
        // When a map is already held, the incoming entries are merged into it instead of replacing
        // it.
        if (_collectedScriptStateChanges.IsCreated)
        {
            Debug.Log("Oh, double-adding of script messages can happen. Neat");
            // I'm not 100% sure that this can happen when we're using the BoardSyncManager to cache
            // reconciled script messages while a save is ongoing

            // Do an overwrite, new input is authoritative. Dispose the container
            // We will always be in sync after receiving a new round of scripting updates
            _serializeHandle.Complete();
            // The chain is completed first because SerializeScriptStateJob may still be reading
            // the held map. Example: held {A:1,B:2} plus incoming {B:3,C:4} becomes {A:1,B:3,C:4}.
            foreach (var (qScriptId, stateMessage) in messages)
            {
                var lQSid = qScriptId;
                var lStateMessage = stateMessage;
                _collectedScriptStateChanges[lQSid] = lStateMessage;
            }
            
            // Only the held map stays in use, so the incoming container is freed after copying.
            messages.Dispose();
            return;
        }

        // Ownership passes here; the container is later freed by Dispose or handed back by
        // ReturnStateOnFailure.
        _collectedScriptStateChanges = messages;
    }

    public void ReturnStateOnFailure(BoardInfo boardInfo)
    {
        // Hands the messages back to BoardSyncManager to merge into its cache for a later save, or
        // drops them when no instance exists; the field is then cleared so Dispose does not free
        // it again.
        if (_collectedScriptStateChanges.IsCreated)
        {
            if (BoardSyncManager.HasInstance)
                BoardSyncManager.MergeCachedScriptMessageSetAndDispose(boardInfo, FullPersist, _subBoardSectorId,
                    _collectedScriptStateChanges);
            else
                _collectedScriptStateChanges.Dispose();
            _collectedScriptStateChanges = default;
        }
    }

    /// <summary>
    /// Immutable complete
    /// </summary>
    /// <param name="fileDir"></param>
    /// <param name="scheduleBatchedJobs">False if you want to schedule additional jobs in thesame batch later, which
    /// is generally a bit faster.</param>
    public void StartSerializing(string fileDir, bool scheduleBatchedJobs)
    {
        BDebug.AssertHard(!_ongoing, "SectorSerializerReset not called before Start");
        _ongoing = true;
        // Every zone collate job becomes one dependency for the serialize chain.
        _combinedCollateHandle = JobHandle.CombineDependencies(_collateJobHandles.AsArray());
        _serializeHandle = SerializeCollated(fileDir, _combinedCollateHandle);
        if (scheduleBatchedJobs) JobHandle.ScheduleBatchedJobs();
    }

    public void CompleteAllCollateJobs()
    {
        // Waits only for collation, not for serialization, compression or the file write.
        JobHandle.CompleteAll(_collateJobHandles.AsArray());
    }

    public void Complete()
    {
        BDebug.AssertHard(_ongoing, "SectorSerializer: Complete called before Start");
        _serializeHandle.Complete();
        _ongoing = false;
    }

    private JobHandle SerializeCollated(string fileDir, JobHandle jh)
    {
        // Length goes back to zero so a repeated run does not append to old output.
        _serializedData.Clear();
        var s = new Writer(_serializedData);
        // Stream order: header with format 5, a bool that is true for partial saves, zone data,
        // the script-state block for partial saves only, extension 0, then the appended 128-bit
        // xxHash3.
        Sector.SerializeSectorHeaderAndAppend(s, 5u);
        s.Write(!FullPersist);
        jh = Sector.SerializeForPersistence(s, _zoneData, _combinedCollateHandle, _combinedCollateHandle);
        if (!FullPersist)
            jh = SerializeScriptStateJob.Create(s, _collectedScriptStateChanges).Schedule(jh);
        jh = Sector.SerializeExtension0Job.Create(s, _zoneData).Schedule(jh);
        jh = AppendXHashCompressAndHashJob.Create(s.GetInternalData(), _compressedData, _tmpCompressBuffer, _result).Schedule(jh);
        // The file job receives the compressed list and the result slot and writes into fileDir.
        jh = WriteNativeListToFileStreamJob.Create(_compressedData, _result, fileDir).Schedule(jh);
        return jh;
    }


    /// <summary>
    /// Writes a presence flag and, when the map exists, its values (not its keys) as one collection
    /// into the shared writer.
    /// </summary>
    [BurstCompile]
    private struct SerializeScriptStateJob : IJob
    {
        private Writer _writer;
        /// <summary>
        /// Safety checks are off for this map so it can be handed into the job; Add completes the
        /// chain before it merges into the map.
        /// </summary>
        [NativeDisableContainerSafetyRestriction]
        private NativeHashMap<QualifiedScriptId, StateMessage> _collectedScriptStateChanges;
        
        public static SerializeScriptStateJob Create(Writer writer, NativeHashMap<QualifiedScriptId, StateMessage> collectedScriptStateChanges)
        {
            return new SerializeScriptStateJob {
                _writer = writer,
                _collectedScriptStateChanges = collectedScriptStateChanges
            };
        }
        
        public void Execute()
        {
            _writer.Write(_collectedScriptStateChanges.IsCreated);
            if (_collectedScriptStateChanges.IsCreated)
            {
                _writer.WriteCollection(_collectedScriptStateChanges.GetValueArray(Allocator.Temp));
            }
        }
    }

    /// <summary>
    /// Seals the stream with its own checksum, compresses it, then hashes the compressed result; it
    /// is the only writer of _result.
    /// </summary>
    [BurstCompile]
    private struct AppendXHashCompressAndHashJob : IJob
    {
        private NativeList<byte> _src; // Everything up until hash index
        private NativeList<byte> _dst; // Everything compressed, the raw bytes to compress from src to dst
        private NativeArray<byte> _tmpCompressBuffer;
        private NativeArray<CompressStatusAndMd5HashPair> _result;

        public static AppendXHashCompressAndHashJob Create(NativeList<byte> src, NativeList<byte> dst,
            NativeArray<byte> tempCompressBuffer, NativeArray<CompressStatusAndMd5HashPair> result)
        {
            return new AppendXHashCompressAndHashJob {
                _src = src,
                _dst = dst,
                _tmpCompressBuffer = tempCompressBuffer,
                _result = result
            };
        }

        public void Execute()
        {
            var xhash = XHash(_src);
            // The hash of every byte before this point is appended, so a reader can recompute it
            // over all but the last 16 bytes.
            NativeHelpers.SerializeUnmanagedAndAppend(_src, xhash);
            // Compression level 8; the temp buffer from MiniZ.MakeCompressionTempBuffer is reused
            // on every run.
            var compressResult = MiniZ.Compress(_src, _dst, 8, _tmpCompressBuffer);
            if (compressResult.Status != MiniZ.CompressResult.OK)
            {
                // On failure the MD5 step is skipped and the hash is left default.
                _result[0] = new CompressStatusAndMd5HashPair(compressResult.Status, default);
                return;
            }

            // MD5 covers the compressed bytes, which the next job writes to disk.
            var hash = Hash(_dst);
            _result[0] = new CompressStatusAndMd5HashPair(compressResult.Status, hash);
        }

        private static unsafe uint4 XHash(NativeArray<byte> data)
        {
            return xxHash3.Hash128(data.GetUnsafeReadOnlyPtr(), data.Length);
        }

        private static unsafe MD5 Hash(NativeArray<byte> data)
        {
            var hash = default(MD5);
            var hashPtr = &hash;
            var dataPtr = (byte*)data.GetUnsafeReadOnlyPtr();
            // The digest is written directly into the local struct through its address.
            PicoHash.MD5.Hash((byte*)hashPtr, dataPtr, data.Length);
            return hash;
        }
    }
}
