using static BrSerialize;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace DataModel
{
    /// <summary>
    /// Stores the programmatic representation of fog state per-party, owned by zone.
    /// </summary>
    public class PartyFowData
    {
        private NativeArray<ushort> _mask;

        private JobHandle _lastJob;
        private JobHandle _lastWriteJob;

        public PartyFowData() : this(true)
        {
        }

        private PartyFowData(bool initializeData)
        {
            if (initializeData)
            {
                // 256 rows of 16 bits: one row per y and z pair, one bit per column.
                _mask = new NativeArray<ushort>(256, Allocator.Persistent);
            }
        }

        public void Dispose()
        {
            // The disposal waits on the last scheduled job, so jobs still reading or writing the
            // mask finish first.
            _mask.Dispose(_lastJob);
            _mask = default;
            _lastJob = default;
            _lastWriteJob = default;
        }

        /// <summary>Each mask row is a uint16, which has 16 bits, which is enough for the board width of 16 tiles. </summary>
        public JobHandle ApplyFogRowsUsingOr(ushort rowMask,
            int localMinY, int localMaxY, int localMinZ, int localMaxZ,
            IZonePresentation presentation)
        {
            var job = FogOfWarJobs.ApplyFogRowsUsingOr.Create(_mask, rowMask, localMinY, localMaxY, localMinZ, localMaxZ);
            // Each write is chained after the previous job so updates to the mask run in order.
            JobHandle handle = _lastJob = job.Schedule(_lastJob);
            _lastWriteJob = handle;
            if (presentation != null)
                _lastJob = presentation.PresentFogOfWarMask(_mask, _lastWriteJob);
            return _lastJob;
        }

        /// <summary>Each mask row is a uint16, which has 16 bits, which is enough for the board width of 16 tiles. </summary>
        public JobHandle ApplyFogRowsUsingAnd(ushort rowMask,
            int localMinY, int localMaxY, int localMinZ, int localMaxZ,
            IZonePresentation presentation)
        {
            var job = FogOfWarJobs.ApplyFogRowsUsingAnd2.Create(_mask, rowMask, localMinY, localMaxY, localMinZ,localMaxZ);
            JobHandle handle = _lastJob = job.Schedule(_lastJob);
            _lastWriteJob = handle;
            if (presentation != null)
                _lastJob = presentation.PresentFogOfWarMask(_mask, _lastWriteJob);
            return _lastJob;
        }

        public JobHandle ApplyFogRowsUsingAnd(NativeArray<ushort> updateMask, NativeSharedInt zoneFogUpdateCounter, IZonePresentation presentation, JobHandle dependsOn)
        {
            // Waits on both the caller's jobs and earlier work on this mask.
            dependsOn = JobHandle.CombineDependencies(dependsOn, _lastJob);
            var job = FogOfWarJobs.ApplyFogMaskUsingAnd.Create(_mask, updateMask, zoneFogUpdateCounter);
            JobHandle handle = _lastJob = job.Schedule(dependsOn);
            _lastWriteJob = handle;
            if (presentation != null)
                _lastJob = presentation.PresentFogOfWarMask(_mask, _lastWriteJob);
            return _lastJob;
        }

        public JobHandle Present(IZonePresentation presentation, JobHandle dependsOn)
        {
            if (presentation != null)
                dependsOn = _lastJob = presentation.PresentFogOfWarMask(_mask, JobHandle.CombineDependencies(dependsOn, _lastJob));
            return dependsOn;
        }


        /// <summary>
        /// The copy runs at once without waiting for _lastJob, so pending jobs must be complete
        /// before cloning.
        /// </summary>
        public PartyFowData Clone()
        {
            var res = new PartyFowData();
            res._mask.CopyFrom(_mask);
            return res;
        }

        public bool SerializeV0(Writer writer)
        {
            // Viewing the 256 ushorts as 64 ulongs allows checking for a uniform mask eight bytes
            // at a time.
            var m64 = _mask.Reinterpret<ulong>(2);

            var isUniform = false;
            var firstVal = m64[0];
            // Only all-clear and all-set masks are uniform; any other first value is written in
            // full.
            if (firstVal == 0 || firstVal == ulong.MaxValue)
            {
                isUniform = true;
                for(int i = 1; i < 64; i++)
                {
                    if (m64[i] != firstVal)
                    {
                        isUniform = false;
                        break;
                    }
                }
            }

            if (isUniform)
            {
                // Minor optimization for empty that allows backwards compatibility and the same outcome..

                if (firstVal == 0)
                    return false; // Empty FOW, flag the board serialize code to just skip writing the board fow data.
                else
                    writer.Write(SerializedContent.AllSet); // A board full of FOW which was previously serialized like any other board. 
            }
            else
            {

                writer.Write(SerializedContent.Mixed); // Board has content so we write it then flag to board serialize code that it can still try deserialize it.
                writer.WriteCollection(_mask);
            }

            return true;
        }

        public static void DeserializeV0(Reader reader, out PartyFowData res)
        {
            // No array is made here, since each branch creates its own.
            res = new PartyFowData(false);
            reader.Read(out SerializedContent type);
            switch (type)
            {
                case SerializedContent.AllSet:
                    res._mask = new NativeArray<ushort>(256, Allocator.Persistent);
                    var m64 = res._mask.Reinterpret<ulong>(2);
                    for (int i = 0; i < 64; i++)
                    {
                        m64[i] = ulong.MaxValue;
                    }
                    break;
                case SerializedContent.Mixed:
                    // The length comes from the stream, so a Mixed block is not checked to hold
                    // 256 rows.
                    reader.ReadCollection(out res._mask);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Stored as a byte ahead of the data; the values are part of the saved format and must not
        /// change.
        /// </summary>
        private enum SerializedContent : byte
        {
            AllSet = 0,
            Mixed = 1
        }
    }
}
