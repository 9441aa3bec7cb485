/*
 * Represents one cubic zone with side 16, identified by its signed coordinate, its interleaved
 * code and its world origin. It owns hide volumes, party fog data, the inactive placeable set and
 * an optional state machine manager, all released in Dispose. DeserializeForPersistence reads a
 * zone in a fixed order and returns the placeable-unpacking job's handle, which must complete
 * before InactiveSet is used.
 */
using System;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using static BrSerialize;
using LegacyDataModel.V4.ClientZoneJobs;
using Spaghet.Legacy.V4;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using LegacyRaw = Bounce.TaleSpire.AssetManagement.PlaceableLoadState;

namespace LegacyDataModel.V4
{
    public class Zone : IDisposable
    {
        //Didn't want to bloat this type, using const values just in case
        public const int SIDE_LENGTH_I = 16;
        public const float SIDE_LENGTH = 16f;
        public const float HALF_SIDE_LENGTH = 8f;

        public readonly short3 Coord;
        public ulong Code { get; }
        public readonly float3 Origin;

        public NativeIdGeneratorInt64 LayoutIdGenerator;

        //Data kept when not in a game
        public InactiveZoneData InactiveSet;

        public SubkeyScanMap<int, PartyFowData> FowData;

        public NativeList<HideVolume> LocalHideVolumes;

        private StateMachineManager? _stateMachineManagerOrNull;

        public StateMachineManager? StateMachineManagerOrNull => _stateMachineManagerOrNull;

        /// <summary>
        /// InactiveSet stays null unless initData is true or it is filled by deserialization, and
        /// Dispose skips it when null.
        /// </summary>
        public Zone(short3 coord, NativeIdGeneratorInt64 layoutIdGenerator = default, StateMachineManager? stateMachineManager = null, bool initData = false)
        {
            Coord = coord;
            Code = ZoneCode.Encode(coord);
            // Origin is the coordinate scaled by the side length, so coord (2, -1, 0) gives (32,
            // -16, 0).
            Origin = (float3)coord * Zone.SIDE_LENGTH;

            _stateMachineManagerOrNull = stateMachineManager;
            // Hide volumes are allocated for every zone, so Dispose releases them without a check.
            LocalHideVolumes = new NativeList<HideVolume>(2, Allocator.Persistent);

            LayoutIdGenerator = layoutIdGenerator;

            if (initData)
            {
                InactiveSet = new InactiveZoneData();
            }
        }

        public void Dispose()
        {
            if (FowData != null)
            {
                // Each PartyFowData owns a persistent mask, so every entry in the map's buffer is
                // disposed.
                var buffer = FowData.GetBuffer(out var size);
                for (var i = 0; i < size; i++)
                {
                    var data = buffer[i];
                    data.Item2.Dispose();
                }
            }
            
            InactiveSet?.Dispose();
            InactiveSet = null;
            LocalHideVolumes.Dispose();
            InactiveSet = null;

            _stateMachineManagerOrNull?.Dispose();
            _stateMachineManagerOrNull = null;
        }

        public static JobHandle DeserializeForPersistence(Reader reader, out Zone zone)
        {
            //Read the coordinate
            reader.Read(out short3 coord);

            // The stored generator value seeds a new persistent id generator for layout ids.
            reader.Read(out long layoutIdGeneratorCurrent);
            var layoutIdGenerator = new NativeIdGeneratorInt64(layoutIdGeneratorCurrent, Allocator.Persistent);

            // Built without initData, so InactiveSet is filled by the out argument of the next
            // call.
            zone = new Zone(coord, layoutIdGenerator);

            reader.Read(out uint layoutCount);
            // Layouts and placeables are read on this thread before the job is scheduled, so the
            // reader already sits after them when the empty flag is read.
            JobHandle handle = InactiveZoneData.DeserializeForPersistence(reader, zone.Coord, zone.Origin, layoutCount, out zone.InactiveSet);

            reader.Read(out bool isEmpty);
            // State machine data follows only for a non-empty zone and is read synchronously; the
            // returned handle covers only the placeable job.
            if (!isEmpty)
            {
                NativeHashMap<NGuid, LegacyRaw> legacyStates = default;
                NativeList<PlaceableLocalAssetData> dataCopy = default;
                NativeList<PlaceableAssetCollider> colliderCopy = default;
                
                PlaceableManager.GetInternalPlaceableData(
                    out dataCopy, out legacyStates, out colliderCopy);
                
                StateMachineManager.DeserializeForPersistence(
                    coord,
                    reader, legacyStates, AssetDb.Placeables,
                    ref zone._stateMachineManagerOrNull);
            }

            return handle;
        }
    }
}
