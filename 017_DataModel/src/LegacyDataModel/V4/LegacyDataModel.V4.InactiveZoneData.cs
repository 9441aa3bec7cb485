/*
 * Holds a zone's placeables and their layouts in persistent native lists, and fills them from
 * serialized zone data. Reading happens on the calling thread: each layout record is followed by
 * its placeables, which are appended back to back into one temporary list. Collation and decoding
 * then run in a scheduled job, and every temporary container is disposed through the job handle.
 * The caller must complete the returned handle before touching the filled lists.
 */
using System;
using System.Runtime.CompilerServices;
using Bounce.BlobAssets;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Bounce.Mathematics;
using static BrSerialize;
using LegacyDataModel.V4.ClientZoneJobs;
using Spaghet.Legacy.V4;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace LegacyDataModel.V4
{
    public class InactiveZoneData : IDisposable
    {
        public NativeGreedyList<Placeable> Placeables;
        public NativeList<PlaceableLayout> Layouts;

        public InactiveZoneData(bool initData = true)
        {
            // With initData false both lists stay unallocated; the capacity of 100 is only a
            // starting size.
            if (initData)
            {
                Placeables = new NativeGreedyList<Placeable>(100, Allocator.Persistent);
                Layouts = new NativeList<PlaceableLayout>(100, Allocator.Persistent);
            }
        }

        public void Dispose()
        {
            Placeables.Dispose();
            Layouts.Dispose();
        }

        public static JobHandle DeserializeForPersistence(Reader reader, short3 zoneCoord, float3 zoneOrigin,
            uint layoutCount, out InactiveZoneData inactive)
        {
            // Always allocates fresh lists, which keeps the job's rule that destinations start
            // empty.
            inactive = new InactiveZoneData();

            var placeables = AssetDb.Placeables;

            //Unpack the source layouts and asset data
            NativeGreedyList<SerializedPlaceable> srcAssetData = new NativeGreedyList<SerializedPlaceable>(100, Allocator.TempJob);
            NativeList<PlaceableLayout> srcLayouts = new NativeList<PlaceableLayout>(100, Allocator.TempJob);

            // Layout and placeable records alternate in the stream, so these reads must keep this
            // order to match it.
            for (int i = 0; i < layoutCount; i++)
            {
                reader.Read(out PlaceableLayout layout);
                srcLayouts.Add(ref layout);

                reader.ReadCollectionInto(srcAssetData);
            }

            //Unpack into a collated purifed form
            JobHandle handle = UnpackSerializedPlaceables(
                srcAssetData, srcLayouts,
                inactive.Placeables, inactive.Layouts,
                placeables, zoneCoord, zoneOrigin);

            // The source lists are freed only after the job finishes, by chaining their disposal
            // onto its handle.
            handle = srcAssetData.Dispose(handle);
            handle = srcLayouts.Dispose(handle);

            return handle;
        }

    
        /// <summary>
        /// Method reads from the serialized src and collates to the dst by merging layouts of the same asset
        /// Also the selection bounds of each placeable are unpacked using the asset bounds
        /// </summary>
        /// <returns>Job handle</returns>
        private static JobHandle UnpackSerializedPlaceables(
            NativeGreedyList<SerializedPlaceable> srcAssetData,
            NativeList<PlaceableLayout> srcLayouts,
            NativeGreedyList<Placeable> dstAssetData,
            NativeList<PlaceableLayout> dstLayouts,
            in NativeHashMap<NGuid, BlobView<PlaceableData>> placeables,
            short3 zoneCoord,
            float3 zoneOrigin)
        {
            // The lookup and copy positions live only for the job and are disposed after it
            // through the returned handle; 50 is a starting capacity.
            NativeList<int> assetCopyPositionsTmp = new NativeList<int>(50, Allocator.TempJob);

            NativeHashMap<NGuid, UnpackSerializedPlaceablesJob.LayoutIndexAndBounds> collatedLayoutLookupTmp =
                new NativeHashMap<NGuid, UnpackSerializedPlaceablesJob.LayoutIndexAndBounds>(50, Allocator.TempJob);

            JobHandle handle = UnpackSerializedPlaceablesJob.Create(
                    srcAssetData, srcLayouts,
                    dstAssetData, dstLayouts,
                    collatedLayoutLookupTmp, assetCopyPositionsTmp,
                    placeables, zoneCoord, zoneOrigin)
                .Schedule();

            handle = collatedLayoutLookupTmp.Dispose(handle);
            handle = assetCopyPositionsTmp.Dispose(handle);

            return handle;
        }
    }
}
