/*
 * Reads a persisted board of format version 0, 1, 2 or 3 into one Board object and raises it to
 * version 3 in place. Each nested VersionN class reads the stream in a fixed order: script cache,
 * zones, hide volumes, GM blocks, atmosphere, then the board material byte and the water and north
 * values for the versions that store them, reusing readers from older versions for sections that
 * did not change. After reading, the UpgradeToVersionN methods must be called one after another
 * from the board's version up to 3, since each asserts the exact previous version. Upgrading swaps
 * atmosphere blocks and the board atmosphere for newer types and fills fields older formats lack
 * with fixed values. Dispose releases the zones and the native hide volume list.
 */
using Bounce;
using Bounce.Collections;
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using static BrSerialize;
using Unity.Collections;
using Unity.Jobs;
namespace LegacyDataModel.Beta
{
    /// <summary>
    /// Version 0 is unknown/unversioned board.
    /// - 1 is legacy GmBlocks, but otherwise the same as version 0. 
    /// - 2 is Board Material Color Index
    /// - 3 is Water and Navigation
    /// 
    /// HideVolumes were introduced in version 0, and has not changed. 
    /// </summary>
    public class Board : System.IDisposable
    {
        /// <summary>
        /// Use latest version
        /// </summary>
        public uint Version { get; private set; } = 3;

        /// <summary>
        /// Keyed by ZoneCode.Encode of each zone's coordinate; every zone added here is disposed by
        /// Dispose.
        /// </summary>
        public readonly DictionaryList<ulong, Zone> Zones = new DictionaryList<ulong, Zone>();

        // Note this must be != null, as the deserializers below add to it.
        public System.Collections.Generic.Dictionary<NGuid, GmBlock> GmBlocks = new System.Collections.Generic.Dictionary<NGuid, GmBlock>(10);

        /// <summary>
        /// At the time of version 0, all atmospheres were embedded, and the only type existing. 
        /// They are now kept and upgraded to the latest atmosphere data.
        /// </summary>
        private AtmosphereDataV0 _latestAtmosphereV0;
        /// <summary>
        /// Filled by Version1.DeserializeAtmosphere for version 1 and 2 boards, or by
        /// UpgradeToVersion1 from the V0 atmosphere; read by UpgradeToVersion3.
        /// </summary>
        private AtmosphereDataV1 _latestAtmosphereV1;
        /// <summary>
        /// Read directly for version 3 boards, or produced by UpgradeToVersion3; the only
        /// atmosphere field callers can reach, so it holds meaningful data only once the board is
        /// at version 3.
        /// </summary>
        public AtmosphereDataV2 LatestAtmosphereV2;

        /// <summary>
        /// Read from the stream for version 2 and 3 boards; upgrading from version 1 sets it to 0.
        /// </summary>
        public byte BoardMatColorIndex;

        /// <summary>
        /// Until read or set by UpgradeToVersion3 this is default(WaterState), all zeros, which
        /// differs from WaterState.Default with its -1 depth and fog factor.
        /// </summary>
        public WaterState WaterState;

        public float North;

        /// <summary>
        /// All shown callers pass false for initNativeCollections, so the list comes from
        /// ReadCollection during deserialization rather than from the constructor.
        /// </summary>
        public NativeList<HideVolume> HideVolumes;

        /// <summary>
        /// Private, so boards come only from the nested VersionN readers; with
        /// initNativeCollections set the list is allocated with capacity 50 and Persistent
        /// lifetime, owned by this board until Dispose.
        /// </summary>
        private Board(uint version, bool initNativeCollections)
        {
            Version = version;
            if (initNativeCollections)
            {
                HideVolumes = new NativeList<HideVolume>(50, Allocator.Persistent);
            }
        }
        
        /// <summary>
        /// Disposes every zone in list order, then the hide volume list; the IsCreated check lets a
        /// board whose list was never allocated be disposed without error.
        /// </summary>
        public void Dispose()
        {
            var zoneList = Zones.List;
            for (int i = 0, len = zoneList.Count; i < len; ++i)
            {
                zoneList[i].Dispose();
            }

            if (HideVolumes.IsCreated)
            {
                HideVolumes.Dispose();
            }
        }

        /// <summary>
        /// Rebuilds the block dictionary with the old count as capacity; each V0 atmosphere block
        /// is replaced by a new V1 block under the same id, and every other block keeps the same
        /// object.
        /// </summary>
        public void UpgradeToVersion1()
        {
            BDebug.AssertHard(this.Version == 0, "UpgradeToVersion1: Version must be 0. Instead found {0}", Version);
            var oldgmBlocks = GmBlocks;
            GmBlocks = new System.Collections.Generic.Dictionary<NGuid, GmBlock>(oldgmBlocks.Count);

            foreach (var (id, block) in oldgmBlocks)
            {
                if (block is AtmosphereBlockV0 v0)
                {
                    GmBlocks.Add(id, new AtmosphereBlockV1(v0));
                }
                else
                {
                    GmBlocks.Add(id, block);
                }
            }

            // The board-level atmosphere is upgraded too, so _latestAtmosphereV1 gets
            // fogMultiplier 0.5 and the V0 copy is no longer read by the upgrade chain.
            _latestAtmosphereV1 = new AtmosphereDataV1(_latestAtmosphereV0);

            Version = 1;
        }

        /// <summary>
        /// Version 2 only adds the board material index, so upgrading sets it to 0 and touches
        /// nothing else.
        /// </summary>
        public void UpgradeToVersion2()
        {
            BDebug.AssertHard(this.Version == 1, "UpgradeToVersion2: Version must be 1. Instead found {0}", Version);
            BoardMatColorIndex = 0;
            Version = 2;
        }
        
        /// <summary>
        /// Same rebuild as UpgradeToVersion1 but from V1 to V2 atmosphere blocks; any leftover V0
        /// block, which only a skipped UpgradeToVersion1 could leave, would be carried over
        /// unchanged.
        /// </summary>
        public void UpgradeToVersion3()
        {
            BDebug.AssertHard(this.Version == 2, "UpgradeTo3: Version must be 2. Instead found {0}", Version);
            var oldGmBlocks = GmBlocks;
            GmBlocks = new System.Collections.Generic.Dictionary<NGuid, GmBlock>(oldGmBlocks.Count);
            foreach (var (id, block) in oldGmBlocks)
            {
                if (block is AtmosphereBlockV1 v1)
                {
                    GmBlocks.Add(id, new AtmosphereBlockV2(v1));
                }
                else
                {
                    GmBlocks.Add(id, block);
                }
            }
            
            LatestAtmosphereV2 = new AtmosphereDataV2(_latestAtmosphereV1);
            // Boards before version 3 store no water or north values, so they get the default
            // water settings and a north of 0.
            WaterState = LegacyDataModel.Beta.WaterState.Default;
            North = 0f;
            Version = 3;
        }

        /// <summary>
        /// Readers for the version 0 layout; HideVolumes reading is shared by every later version
        /// because that section never changed.
        /// </summary>
        public static class Version0
        {
            /// <summary> Birth of persisted Board </summary>
            public static Board DeserializeForPersistence(Reader reader)
            {
                // The script cache section comes first in the stream and must be consumed before
                // the zone count; any return value is discarded, so the board keeps nothing from
                // it.
                Spaghet.Legacy.Beta.ScriptCache.Deserialize(reader);

                var result = new Board(0, false);

                // A count of 0 gives an empty job array and a board with no zones.
                reader.Read(out int lenZones);
                using (var zoneJobsArray = new NativeArray<JobHandle>(lenZones, Allocator.Temp))
                {
                    // The copy lets the loop assign elements, since a using variable is read-only;
                    // both copies refer to the same native buffer freed at the end of the block.
                    var zoneJobs = zoneJobsArray;
                    for (int i = 0; i < lenZones; ++i)
                    {
                        // Each zone read returns a job handle for work on that zone, which may
                        // still be pending when the loop reads the next zone.
                        zoneJobs[i] = Zone.DeserializeForPersistence(reader, out Zone z);

                        ulong zoneKey = ZoneCode.Encode(z.Coord);
                        result.Zones.Add(zoneKey, z);
                    }

                    // Waits for every zone job before the temporary array is freed and before any
                    // zone is used; for example, with three zones the three handles are combined
                    // into one and completed once.
                    var finalZoneJob = JobHandle.CombineDependencies(zoneJobs);
                    finalZoneJob.Complete();
                }

                // The stream stores these sections in exactly this order, so swapping calls would
                // read one section's bytes as another.
                DeserializeHideVolumes(result, reader);
                DeserializeGmBlocks(result, reader);
                DeserializeAtmosphere(result, reader);

                return result;
            }

            public static void DeserializeHideVolumes(Board res, Reader reader)
            {
                reader.ReadCollection(out res.HideVolumes);
            }

            /// <summary>
            /// Adds blocks in the order atmosphere, marker, text, cinematic; Dictionary.Add throws
            /// ArgumentException if two blocks, of any kind, share an Id.
            /// </summary>
            public static void DeserializeGmBlocks(Board res, Reader reader)
            {
                GmDataAssetV0.DeserializeAndAdvance(reader, out var gm);
                foreach (var b in gm.AtmosphereBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
                foreach (var b in gm.MarkerBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
                foreach (var b in gm.TextBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
                foreach (var b in gm.CinematicBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
            }

            /// <summary>
            /// Kept private because V0 atmosphere data is only a source for UpgradeToVersion1.
            /// </summary>
            public static void DeserializeAtmosphere(Board res, Reader reader)
            {
                reader.Read(out res._latestAtmosphereV0);
            }
        }

        /// <summary>
        /// Version 1 uses the same layout as version 0 except that GM atmosphere blocks and the
        /// board atmosphere are read as V1 types.
        /// </summary>
        public static class Version1
        {
            public static Board DeserializeForPersistence(Reader reader)
            {
                Spaghet.Legacy.Beta.ScriptCache.Deserialize(reader);

                var result = new Board(1, false);

                reader.Read(out int lenZones);
                using (var zoneJobsArray = new NativeArray<JobHandle>(lenZones, Allocator.Temp))
                {
                    var zoneJobs = zoneJobsArray;
                    for (int i = 0; i < lenZones; ++i)
                    {
                        zoneJobs[i] = Zone.DeserializeForPersistence(reader, out Zone z);

                        ulong zoneKey = ZoneCode.Encode(z.Coord);
                        result.Zones.Add(zoneKey, z);
                    }

                    var finalZoneJob = JobHandle.CombineDependencies(zoneJobs);
                    finalZoneJob.Complete();
                }

                // Hide volumes are read with the version 0 reader, as the section is unchanged.
                Version0.DeserializeHideVolumes(result, reader);
                DeserializeGmBlocks(result, reader);
                DeserializeAtmosphere(result, reader);

                return result;
            }

            public static void DeserializeGmBlocks(Board res, Reader reader)
            {
                GmDataAssetV1.DeserializeAndAdvance(reader, out var gm);
                foreach (var b in gm.AtmosphereBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
                foreach (var b in gm.MarkerBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
                foreach (var b in gm.TextBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
                foreach (var b in gm.CinematicBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
            }

            public static void DeserializeAtmosphere(Board res, Reader reader)
            {
                reader.Read(out res._latestAtmosphereV1);
            }
        }
        
        
        /// <summary>
        /// Same layout as version 1 with the board material index byte added after the atmosphere.
        /// </summary>
        public static class Version2
        {
            /// <summary>
            /// Added BoardMatColorIndex
            /// </summary>
            public static Board DeserializeForPersistence(Reader reader)
            {
                Spaghet.Legacy.Beta.ScriptCache.Deserialize(reader);

                var result = new Board(2, false);

                reader.Read(out int lenZones);
                using (var zoneJobsArray = new NativeArray<JobHandle>(lenZones, Allocator.Temp))
                {
                    var zoneJobs = zoneJobsArray;
                    for (int i = 0; i < lenZones; ++i)
                    {
                        zoneJobs[i] = Zone.DeserializeForPersistence(reader, out Zone z);

                        ulong zoneKey = ZoneCode.Encode(z.Coord);
                        result.Zones.Add(zoneKey, z);
                    }

                    var finalZoneJob = JobHandle.CombineDependencies(zoneJobs);
                    finalZoneJob.Complete();
                }

                Version0.DeserializeHideVolumes(result, reader);
                // GM blocks and atmosphere still use the version 1 formats.
                Version1.DeserializeGmBlocks(result, reader);
                Version1.DeserializeAtmosphere(result, reader);
                DeserializeBoardMat(result, reader);
                
                return result;
            }

            public static void DeserializeBoardMat(Board res, Reader reader)
            {
                reader.Read(out res.BoardMatColorIndex);
            }
        }
        
        /// <summary>
        /// Version 3 reads V2 atmosphere blocks and atmosphere, keeps the version 2 material byte,
        /// and appends the water and north values.
        /// </summary>
        public static class Version3
        {
            /// <summary>
            /// Added Water and navigation
            /// </summary>
            public static Board DeserializeForPersistence(Reader reader)
            {
                Spaghet.Legacy.Beta.ScriptCache.Deserialize(reader);

                var result = new Board(3, false);

                reader.Read(out int lenZones);
                using (var zoneJobsArray = new NativeArray<JobHandle>(lenZones, Allocator.Temp))
                {
                    var zoneJobs = zoneJobsArray;
                    for (int i = 0; i < lenZones; ++i)
                    {
                        zoneJobs[i] = Zone.DeserializeForPersistence(reader, out Zone z);

                        ulong zoneKey = ZoneCode.Encode(z.Coord);
                        result.Zones.Add(zoneKey, z);
                    }

                    var finalZoneJob = JobHandle.CombineDependencies(zoneJobs);
                    finalZoneJob.Complete();
                }

                Version0.DeserializeHideVolumes(result, reader);
                DeserializeGmBlocks(result, reader);
                DeserializeAtmosphere(result, reader);
                Version2.DeserializeBoardMat(result, reader);
                // Water and north come last, after the material byte, so they are read after it.
                DeserializeWaterAndNavigation(result, reader);
                return result;
            }

            public static void DeserializeGmBlocks(Board res, Reader reader)
            {
                GmDataAssetV2.DeserializeAndAdvance(reader, out var gm);
                foreach (var b in gm.AtmosphereBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
                foreach (var b in gm.MarkerBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
                foreach (var b in gm.TextBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
                foreach (var b in gm.CinematicBlocks)
                {
                    res.GmBlocks.Add(b.Id, b);
                }
            }

            public static void DeserializeAtmosphere(Board res, Reader reader)
            {
                reader.Read(out res.LatestAtmosphereV2);
            }

            /// <summary>
            /// Reads the water state as one value and then north as a float, in that order.
            /// </summary>
            public static void DeserializeWaterAndNavigation(Board res, Reader reader)
            {
                reader.Read(out res.WaterState);
                reader.Read(out res.North);
            }
        }
    }
}
