/*
 * Compresses a writer's serialized bytes on a worker thread and records an MD5 of the compressed
 * output. The constructor allocates an output list, a one-slot result array and a MiniZ scratch
 * buffer. It then schedules a Burst job after dependsOn and ties the writer's disposal to that
 * job. The job hashes the source, appends that hash to the source, compresses the combined bytes
 * into the output and hashes the output. Callers poll HasCompleted, read CompletedSuccessfully
 * (which completes the job) before Md5Hash or CompressedData, and finally Dispose the three
 * TempJob allocations.
 */
using System;
using static BrSerialize;
using Bounce.Unmanaged;
using NetMiniZ;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;

namespace DataModel
{
    public class CompressingSyncData : IDisposable
    {
        private NativeArray<byte> _tmpCompressBuffer;
        private NativeList<byte> _compressedData;

        // Need to call JobHandle.Complete() before using
        private JobHandle JobHandle;

        // Don't use directly, but JobHandle.Complete();
        private NativeArray<Result> _result;
        
        public bool HasCompleted => JobHandle.IsCompleted;

        public bool CompletedSuccessfully
        {
            get
            {
                // The assert means this getter is only valid once the job has finished, so
                // Complete() never blocks here. Complete() is still called so the result slot can
                // be read on this thread.
                Bounce.BDebug.AssertHard(HasCompleted, "CompressingSyncData: CompletedSuccessfully called while saving");
                JobHandle.Complete();
                return _result[0].StatusCode == MiniZ.CompressResult.OK;
            }
        }

        public MD5 Md5Hash
        {
            get
            {
                // Reads the slot without completing the job, so read it only after
                // CompletedSuccessfully. When compression failed it holds a default MD5.
                return _result[0].Md5Hash;
            }
        }

        public NativeArray<byte> CompressedData => _compressedData;

        public unsafe CompressingSyncData(Writer writer, JobHandle dependsOn)
        {
            // The initial capacity is the uncompressed byte count.
            _compressedData = new NativeList<byte>(writer.BytesWritten, Allocator.TempJob);
            _result = new NativeArray<Result>(1, Allocator.TempJob, NativeArrayOptions.UninitializedMemory);
            _tmpCompressBuffer = MiniZ.MakeCompressionTempBuffer(Allocator.TempJob);
            JobHandle =
                CompressAndHashForSyncJob.Create(writer.GetInternalData(), _compressedData, _tmpCompressBuffer, _result)
                    .Schedule(dependsOn);
            // The job still reads and appends to the writer's internal list, so the writer is
            // disposed only once the job handle is done.
            writer.Dispose(JobHandle);
        }

        [BurstCompile]
        private struct CompressAndHashForSyncJob : IJob
        {
            //inputs
            private NativeList<byte> _src;
            private NativeList<byte> _dst;
            private NativeArray<byte> _tmpCompressBuffer;
            private NativeArray<Result> _result;

            public static CompressAndHashForSyncJob Create(NativeList<byte> src, NativeList<byte> dst, NativeArray<byte> tempCompressBuffer, NativeArray<Result> result)
            {
                var job = new CompressAndHashForSyncJob();
                job._src = src;
                job._dst = dst;
                job._tmpCompressBuffer = tempCompressBuffer;
                job._result = result;
                return job;
            }

            public void Execute()
            {
                // Hashes the uncompressed bytes before the hash itself is appended.
                var srcHash = Hash(_src);

                // append the hash in the end
                NativeHelpers.SerializeUnmanagedAndAppend(_src, srcHash);

                // The view is taken after the append, so the compressed stream includes the source
                // hash at its end.
                NativeArray<byte> srcArray = _src;
                var compressResult =
                    MiniZ.Compress(srcArray, _dst, 8, _tmpCompressBuffer);

                // On failure the result carries an empty MD5, and the output list's contents are
                // not used.
                if (compressResult.Status != MiniZ.CompressResult.OK)
                {
                    _result[0] = new Result(compressResult.Status, new MD5());
                    return;
                }

                // Unlike the appended hash, this hash covers the compressed bytes, which are what
                // CompressedData exposes.
                var dstHash = Hash(_dst);

                _result[0] = new Result(compressResult.Status, dstHash);
            }

            private static unsafe MD5 Hash(NativeArray<byte> data)
            {
                MD5 hash = default;
                var hashPtr = &hash;
                var dataPtr = (byte*) data.GetUnsafeReadOnlyPtr();
                PicoHash.MD5.Hash((byte*) hashPtr, dataPtr, data.Length);
                return hash;
            }
        }

        /// <summary>
        /// Single value written by the job into _result[0].
        /// </summary>
        readonly struct Result
        {
            public readonly int StatusCode;
            public readonly MD5 Md5Hash;

            public Result(int statusCode, MD5 hash)
            {
                StatusCode = statusCode;
                Md5Hash = hash;
            }
        }

        /// <summary>
        /// Frees the job's buffers. The job must have finished first, because it still writes to
        /// all three.
        /// </summary>
        public void Dispose()
        {
            _tmpCompressBuffer.Dispose();
            _compressedData.Dispose();
            _result.Dispose();
        }
    }
}
