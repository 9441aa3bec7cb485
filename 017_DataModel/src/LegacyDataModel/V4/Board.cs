/*
 * Holds a whole V4 board: zones keyed by their encoded coordinate, hide volumes, GM blocks,
 * atmosphere, water settings and the north angle. Loading goes through the versioned
 * DeserializeForPersistence. Formats 0–3 are read as Beta boards, upgraded step by step to version
 * 3, then converted by UpgradeFrom. Format 4 is read directly from the stream. UpgradeFrom
 * schedules one conversion job per zone, copies the board-level data on the calling thread, and
 * completes every job before disposing the old board. Dispose releases each zone and the native
 * hide-volume list.
 */
using System;
using System.Collections.Generic;
using Bounce.BlobAssets;
using Bounce.Unmanaged;
using static BrSerialize;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using DataModel;
using Spaghet.Legacy.V4;
using Spaghet.Legacy.Beta;
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;
using static Bounce.Unmanaged.NativeCollectionExtensionMethods;
using static Bounce.BDebug;
using static Bounce.ManagedCollections.ManagedCollectionExtensions;
using static BrSerializeHelpers;
using static Bounce.TaleSpire.AssetManagement.AssetsDataView;


namespace LegacyDataModel.V4
{
    /// <summary>
    /// Represents whole map
    /// </summary>
    public partial class Board : IDisposable
    {

        #region --- IDisposable Implementation ---


        /// <summary>
        /// Disposes every zone, then the hide volume list.
        /// </summary>
        public void Dispose()
        {
            var zones = Zones.List;
            var zoneCount = zones.Count;
            for(var i = 0; i < zoneCount; ++i)
            {
                var zone = zones[i];

                zone.Dispose();
            }


            // HideVolumes is only allocated during loading or upgrade, so the IsCreated check
            // keeps Dispose working on a board that never got one.
            if(HideVolumes.IsCreated)
                HideVolumes.Dispose();
        }

        #endregion


        #region --- Public API ---

        /// <summary>
        ///     Convert world-space position to 4D (x/y/z/anchor) zone coordinates. Always round down.
        /// </summary>
        public static short3 PosToZoneCoord(float3 worldPos) { return bmath.floorToShort(worldPos / 16f); }

        #endregion


        /// <summary>
        ///     Upgrade from a previous board format, producing a new instance of V4 format.
        /// </summary>
        static Board UpgradeFrom(Beta.Board oldBoard)
        {
            // The Beta board must already have been upgraded to version 3 before it can be
            // converted to this format.
            AssertHard<int>(oldBoard.Version == 3u, "UpgradeToVersion3: Version must be 3. Instead found {0}", VERSION);

            var newBoard = new Board();
            var oldZones = oldBoard.Zones.List;
            int oldZoneCount = oldZones.Count;
            // Collects one job handle per zone; all of them are combined and completed near the
            // end of the method.
            using var jobs = new NativeList<JobHandle>( oldZoneCount, Allocator.Temp );

            //First upgrade/convert Zones.
            for( int i = 0; i < oldZoneCount; i++ )
            {
                var oldZone = oldZones[i];

                Spaghet.Legacy.V4.StateMachineManager newStateManager = null;
                var oldStateManager = oldZone.StateMachineManagerOrNull;
                // Only zones that had a Beta state machine manager get a V4 one; this choice also
                // selects which conversion job runs below.
                if( oldStateManager != null )
                {
                    oldStateManager = oldZone.StateMachineManagerOrNull;
                    // The script id heads are taken from the old manager rather than rebuilt. The
                    // new state list only gets its capacity from the old state count and starts
                    // empty, to be filled by RequestStateSlots in the job.
                    var newScriptHeads = oldStateManager.StealScriptIdHeads();
                    var newState = new NativeList<Spaghet.Legacy.V4.PrivateState>( oldStateManager.State.Count(), Allocator.Persistent );
                    newStateManager = new Spaghet.Legacy.V4.StateMachineManager( oldZone.Coord, newState, newScriptHeads );
                }

                // The new layout id generator is seeded with a value drawn from the old zone's
                // generator, so later ids continue from the old zone's sequence.
                var newLayoutIdGen = new NativeIdGeneratorInt64( oldZone.LayoutIdGenerator.GenId(), Allocator.Persistent );
                var newZone = new Zone( oldZone.Coord, newLayoutIdGen, newStateManager, true );
                var oldInactiveSet = oldZone.InactiveSet;
                var newInactiveSet = newZone.InactiveSet;

                //All other fields of Zone are constructed to the defaults that we want.
                //insert new zone into board:
                newBoard.Zones.Add( newZone.Code, newZone );


                // A null manager means the zone had no script state, so the simpler job is enough.
                if( newStateManager == null )
                {
                    var job = ConvertZoneJobNoStateMachines.Create( oldInactiveSet.Transforms,
                                                                    oldInactiveSet.Layouts,
                                                                    newInactiveSet.Placeables,
                                                                    newInactiveSet.Layouts ).Schedule();
                    jobs.Add( ref job );
                }
                else
                {
                    // The old manager's State map is read by the job, so the old board must not be
                    // disposed until the job is done.
                    var job = ConvertZoneJobWithStateMachines.Create( oldInactiveSet.Transforms,
                                                                      oldInactiveSet.Layouts,
                                                                      newInactiveSet.Placeables,
                                                                      newInactiveSet.Layouts,
                                                                      newStateManager,
                                                                      oldStateManager.State ).Schedule();
                    jobs.Add( ref job );
                }

            }

            //---Create new HideVolumes
            {
                // Hide volumes are rebuilt one by one from the old id, bounds and state byte.
                newBoard.HideVolumes = new NativeList<HideVolume>( Allocator.Persistent );
                var oldHideVolumes = oldBoard.HideVolumes;
                var count = oldHideVolumes.Length;
                for( int i = 0; i < count; i++ )
                {
                    ref var oldHideVol = ref oldHideVolumes.ElementReadOnlyRef( i );
                    var newHideVol = new HideVolume( oldHideVol.Id, oldHideVol.Bounds, oldHideVol.State );
                    newBoard.HideVolumes.Add( ref newHideVol );
                }
            }

            //Other fields are identical.
            newBoard.Atmosphere = ConvertAtmosphereData( oldBoard.LatestAtmosphereV2 );
            // Atmosphere comes from the old board's V2 atmosphere data, and the material color
            // index is copied as is.
            newBoard.BoardMatColorIndex = oldBoard.BoardMatColorIndex;

            //convert GmBlocks:
            foreach( var (guid,oldGmBlock) in oldBoard.GmBlocks )
            {
                // Each GM block is converted by its runtime type and keeps its original guid key.
                var newGmBlock = ConvertGmBlock( oldGmBlock );
                newBoard.GmBlocks.Add( guid, newGmBlock );
            }

            //convert WaterState:
            newBoard.North = oldBoard.North;
            var oldWaterState = oldBoard.WaterState;
            // Water settings are rebuilt as the immutable WaterState from the old board's water
            // fields.
            newBoard.WaterState = new WaterState( oldWaterState.WaterKind, oldWaterState.WaterDepth, oldWaterState.WaterFogFactor );


            var combinedJobHandles = JobHandle.CombineDependencies( jobs );
            // Blocks until every zone conversion finishes; the jobs read the old zones' lists, so
            // this has to happen before the old board is disposed below.
            combinedJobHandles.Complete();

            // The old board is consumed here; callers must not use the Beta board passed in after
            // this returns.
            oldBoard.Dispose();

            return newBoard;
        }


        /// <summary>
        /// Maps each Beta GM block type to its V4 counterpart; any other type throws, so an
        /// unrecognized block aborts the upgrade.
        /// </summary>
        static GmBlock ConvertGmBlock( Beta.GmBlock gmBlock )
        {
            switch( gmBlock )
            {
                case Beta.AtmosphereBlockV2 abv2:  return ConvertAtmosphereBlock( abv2 );
                case Beta.MarkerBlock m:           return new MarkerBlock { Id=m.Id, Position=m.Position, Height=m.Height, Name=m.Name };
                case Beta.TextBlock text:          return new TextBlock { Id=text.Id, Position=text.Position, Text=text.Text };
                // Cutscenes are copied into a new list field by field through the CutsceneData
                // constructor, which also marks each one valid.
                case Beta.CinematicBlock cinematic:
                {
                    var newCutscenes = new List<CutsceneData>();
                    int cutsceneCount = cinematic.Cutscenes.Count;
                    for( int i = 0; i < cutsceneCount; i++ )
                    {
                        var oldCutscene = cinematic.Cutscenes[i];

                        newCutscenes.Add(
                            new CutsceneData( oldCutscene.Guid, oldCutscene.Position, oldCutscene.TiltEuler, oldCutscene.RotationEuler, oldCutscene.Zoom,
                                              oldCutscene.HidePlaneHeight ) );
                    }
                    return new CinematicBlock {
                                                  Id               = cinematic.Id,
                                                  Position         = cinematic.Position,
                                                  Cutscenes        = newCutscenes
                                              };
                }
                default: throw new Exception( "Unknown block type " + gmBlock );
            }
        }

        /// <summary>
        /// Keeps the block's id, position and content and converts only its atmosphere data.
        /// </summary>
        static AtmosphereBlock ConvertAtmosphereBlock( Beta.AtmosphereBlockV2 oldAtmosBlock )
        {
            var atmosBlock = new AtmosphereBlock
                             {
                                 Id         = oldAtmosBlock.Id,
                                 Position   = oldAtmosBlock.Position,
                                 Content    = oldAtmosBlock.Content,
                                 Data       = ConvertAtmosphereData( oldAtmosBlock.Data )
                             };

            return atmosBlock;
        }
        /// <summary>
        /// A field-for-field copy; the water fields are carried inside the atmosphere data as well
        /// as into the separate WaterState.
        /// </summary>
        static AtmosphereData ConvertAtmosphereData( Beta.AtmosphereDataV2 oldAtmosData )
        {
            var atmosphereData = new AtmosphereData
                                 {
                                     music            = oldAtmosData.music,
                                     musicVolume      = oldAtmosData.musicVolume,
                                     ambientMusic     = oldAtmosData.ambientMusic,
                                     ambientVolume    = oldAtmosData.ambientVolume,
                                     dayCycle         = oldAtmosData.dayCycle,
                                     timeOfDay        = oldAtmosData.timeOfDay,
                                     sunDirection     = oldAtmosData.sunDirection,
                                     posteffect       = oldAtmosData.posteffect,
                                     postEffectAmount = oldAtmosData.postEffectAmount,
                                     fogMultiplier    = oldAtmosData.fogMultiplier,
                                     waterKind        = oldAtmosData.waterKind,
                                     waterDepth       = oldAtmosData.waterDepth,
                                     waterFogFactor   = oldAtmosData.waterFogFactor,
                                     exposure         = oldAtmosData.exposure
                                 };
            return atmosphereData;
        }//end method.


        /// <summary>
        /// Entry point for loading: any version other than 4 logs an upgrade warning before being
        /// routed.
        /// </summary>
        public static Board DeserializeForPersistence( BrSerialize.Reader reader, uint version )
        {
            if( version != VERSION )
                Debug.LogWarning( "UPGRADING BOARD FORMAT VERSION FROM " + version + " TO " + VERSION );

            switch( version )
            {
                // Each older version is read with its own Beta reader and then upgraded in
                // sequence to 3, e.g. version 1 runs UpgradeToVersion2 and then UpgradeToVersion3
                // before UpgradeFrom.
                case 0:
                {
                    var intermediate = Beta.Board.Version0.DeserializeForPersistence( reader );
                    intermediate.UpgradeToVersion1();
                    intermediate.UpgradeToVersion2();
                    intermediate.UpgradeToVersion3();
                    return UpgradeFrom( intermediate );
                }
                case 1:
                {
                    var intermediate = Beta.Board.Version1.DeserializeForPersistence( reader );
                    intermediate.UpgradeToVersion2();
                    intermediate.UpgradeToVersion3();
                    return UpgradeFrom( intermediate );
                }
                case 2:
                {
                    var intermediate = Beta.Board.Version2.DeserializeForPersistence( reader );
                    intermediate.UpgradeToVersion3();
                    return UpgradeFrom( intermediate );
                }
                case 3:
                {
                    var intermediate = Beta.Board.Version3.DeserializeForPersistence( reader );
                    return UpgradeFrom( intermediate );
                }
                // Current format: read directly, with no intermediate board.
                case Board.VERSION:
                {
                    return DeserializeForPersistence( reader );
                }
                default:
                        // Any version above 4 or otherwise unknown is rejected.
                        throw new Exception( $"Cannot load from format {version} to intermediate format V4" );
            }
        }




        /// <summary>
        /// Reads the V4 stream in a fixed order: zone count, zones, hide volumes, GM data,
        /// atmosphere, material color index, water state and north. The order must match how the
        /// stream was written.
        /// </summary>
        static Board DeserializeForPersistence(BrSerialize.Reader reader)
        {
            var board = new Board();
                
            {
                reader.Read(out int zCount);

                NativeHashMap<NGuid, PlaceableLoadState> _Unused_;
                NativeList<PlaceableLocalAssetData> _Unused2_;
                NativeList<PlaceableAssetCollider> _Unused3_;
                PlaceableManager.GetInternalPlaceableData( out _Unused2_, out _Unused_, out _Unused3_ );

                // Sized to the zone count read from the stream; a zero count leaves the board with
                // no zones.
                using var jobs = new NativeArray<JobHandle>( zCount, Allocator.Temp );
                for (int i=0;i<zCount;++i)
                {

                    // Each zone returns a job handle, and the reader moves on to the next zone
                    // while earlier jobs may still be running.
                    jobs[ i ] = Zone.DeserializeForPersistence(reader, out var zone);

                    // Zones are keyed by ZoneCode.Encode of their coordinate, so two zones with
                    // the same coordinate would collide on Add.
                    ulong code = ZoneCode.Encode(zone.Coord);
                    board.Zones.Add( code, zone );
                }//end foreach zone

                var overallJobHandle = JobHandle.CombineDependencies( jobs );
                // All zone jobs are completed before any later field is read or the board is
                // returned.
                overallJobHandle.Complete();
            }


            reader.ReadCollection( out board.HideVolumes );

            //GM DATA:
            GmDataAsset.DeserializeAndAdvance(reader, out var gmBlocks);
            // Moves the four typed block lists into the single GmBlocks dictionary.
            board.UnpackGmBlocks( gmBlocks );

            reader.Read(out board.Atmosphere);
            reader.Read(out board.BoardMatColorIndex);

            reader.Read(out board.WaterState);
            reader.Read(out board.North);

            return board;
        }


        #region --- Persistence ---

        /// <summary>
        /// Uses Dictionary.Add, so a duplicate block id, even across different block kinds, throws.
        /// </summary>
        void UnpackGmBlocks(GmDataAsset data)
        {
            foreach(var block in data.AtmosphereBlocks)
                GmBlocks.Add(block.Id, block);

            foreach(var block in data.MarkerBlocks)
                GmBlocks.Add(block.Id, block);

            foreach(var block in data.TextBlocks)
                GmBlocks.Add(block.Id, block);

            foreach(var block in data.CinematicBlocks)
                GmBlocks.Add(block.Id, block);
        }

        #endregion

        /// <summary>
        ///     Board version. This specifies the board format on disk.
        /// </summary>
        const int VERSION = 4;

        /// <summary>
        /// Zones keyed by the ulong encoding of each zone coordinate.
        /// </summary>
        public readonly DictionaryList<ulong, Zone> Zones = new DictionaryList<ulong, Zone>();
        public const byte       UNSET_SHADER_STATE_ID = 0;
        public AtmosphereData   Atmosphere;
        public byte             BoardMatColorIndex;
        public WaterState       WaterState;
        public float            North;
        /// <summary>
        /// Native list owned by the board and released in Dispose.
        /// </summary>
        public NativeList<HideVolume> HideVolumes;
        /// <summary>
        /// GM blocks of every kind, keyed by their NGuid id.
        /// </summary>
        public readonly Dictionary<NGuid, GmBlock> GmBlocks = new Dictionary<NGuid, GmBlock>(10);

    }
}
