/*
 * Writes a version 4 board by hand with BrSerialize's Writer, in the order the legacy reader reads
 * it, then gzips it into a temporary file and loads it through LegacyBoardFileLoader. The main
 * test then checks that placements, door script states, hide volumes, a GM text block and the
 * board settings come back as current types. Because each field follows the previous one, a change
 * to any written field shifts everything after it. Other tests check that a file whose header
 * carries Board.VERSION is refused before any body is read, and that V4 atmospheres differing only
 * in exposure compare unequal.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.Unmanaged;
using DataModel;
using DataModel.Legacy;
using Spaghet.Runtime;
using Tests.Spaghet;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static BrSerialize;
using V4 = LegacyDataModel.V4;
using PrivateState_V4 = Spaghet.Legacy.V4.PrivateState;
using UniqueScriptId_V4 = Spaghet.Legacy.V4.UniqueScriptId;
using ExecutionResultCode_V4 = Spaghet.Legacy.V4.ExecutionResultCode;

namespace Tests.DataModel
{
    public class LegacyBoardTests
    {
        /// <summary>
        /// A V4 placement as InactiveZoneData reads it: position in hundredths from the zone
        /// origin, script index, rotation.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct StoredPlaceable
        {
            /// <summary>
            /// The position is stored in hundredths from the zone origin: 150 is 1.5 units.
            /// </summary>
            public short3 ZoneLocalPosition;
            public int ScriptIndex;
            public byte Rotation;
        }

        static readonly short3 ZoneCoord = new short3(1, 0, 2);
        static readonly NGuid TextId = new NGuid("11111111-2222-3333-4444-555555555555");
        static readonly NGuid VolumeId = new NGuid("66666666-7777-8888-9999-aaaaaaaaaaaa");

        /// <summary>
        /// Only the header is written here, in field order. The newer-version test writes nothing
        /// after it.
        /// </summary>
        static void WriteHeader(Writer w, uint version)
        {
            w.Write(0xD1CEFACEU);
            w.Write(version);
            w.Write(99UL);
            w.Write(50);
        }

        /// <summary>
        /// A version 4 board, written in the order its reader reads it: one zone holding two doors
        /// (the second one opened, state 1) with their script state, two hide volumes (the second
        /// with a state no volume has), a text block, atmosphere, board colour, water and north.
        /// </summary>
        static void WriteV4Board(Writer w, NGuid doorId)
        {
            WriteHeader(w, 4);
            w.Write(1);
            w.Write(ZoneCoord);
            w.Write(41L);
            w.Write(1u);
            // One layout covers both doors, with an asset count of 2. This matches the two
            // placements written after it.
            w.Write(new V4.PlaceableLayout(1, 1, doorId, Bounce.TaleSpire.AssetManagement.PlaceableKind.Prop, default, 2));
            w.Write(2);
            w.Write(2);
            // The zone-local position (150, 0, 250) is 1.5 and 2.5 from the zone origin. The
            // second door, at 450, is 4.5 along x.
            w.Write(new StoredPlaceable { ZoneLocalPosition = new short3(150, 0, 250), ScriptIndex = 0 });
            w.Write(new StoredPlaceable { ZoneLocalPosition = new short3(450, 0, 250), ScriptIndex = 1 });
            w.Write(false);

            w.Write((ushort)2);
            // The first door's state keeps the default state code of 0, which the test reads as
            // closed.
            w.Write(new PrivateState_V4.Serialized { ScriptId = new UniqueScriptId_V4(15, 0), PlaceableId = doorId, ExecutionState = { ExecutionResultCode = ExecutionResultCode_V4.Yielded } });
            // The second door has state code 1 and a start time of 2.5. Both values are asserted
            // after loading.
            w.Write(new PrivateState_V4.Serialized { ScriptId = new UniqueScriptId_V4(15, 1), PlaceableId = doorId, LocalTimeStartTime = 2.5f, ExecutionState = { ExecutionStateCode = 1, ExecutionResultCode = ExecutionResultCode_V4.Yielded } });
            using (var hashes = new NativeParallelHashMap<ContentGuid, ScriptHash>(1, Allocator.Temp))
                w.WriteCollection(hashes);
            var heads = StateMachineManager.CreateScriptIdHeadsArray(Allocator.Temp);
            // Records 2 under key 15, matching the two script ids, (15, 0) and (15, 1), written
            // above.
            heads.Add(15, 2);
            w.WriteCollection(heads);
            heads.Dispose();

            using (var volumes = new NativeList<V4.HideVolume>(2, Allocator.Temp))
            {
                // The volume centred at (20, 1, 36) carries state 1. The test expects this state
                // back at that point.
                volumes.Add(new V4.HideVolume(VolumeId, new Bounds(new Vector3(20, 1, 36), new Vector3(4, 2, 4)), 1));
                // State 7 is not kept: the test expects 0 at this volume's centre after loading.
                volumes.Add(new V4.HideVolume(new Bounds(new Vector3(50, 1, 50), new Vector3(4, 2, 4)), 7));
                w.WriteCollection(volumes);
            }

            w.Write(0);
            w.Write(0);
            w.Write(1);
            // The text block's id, position and text follow directly one after another.
            w.Write(TextId);
            w.Write(new float3(17, 0, 33));
            w.WriteString("Beware of the door");
            w.Write(0);

            w.Write(new V4.AtmosphereData { exposure = 1.25f, timeOfDay = 0.5f });
            // A board colour index of 3, which is asserted as matColorIndex.
            w.Write((byte)3);
            // The water values asserted after loading are kind 2 and depth 1.5.
            w.Write(new V4.WaterState(2, 1.5f, 0.75f));
            w.Write(90f);
        }

        static string WriteFile(NativeList<byte> bytes)
        {
            // Each run gets its own file name in the temp directory, and the caller deletes the
            // file.
            var path = Path.Combine(Path.GetTempPath(), "legacy-board-" + System.Guid.NewGuid() + ".board");
            using (var file = File.Create(path))
            using (var zip = new GZipStream(file, CompressionMode.Compress))
                zip.Write(bytes.AsArray().ToArray());
            return path;
        }

        static PersistDeserializeResult Load(string path, out Board board, out byte matColorIndex,
            out AtmosphereData atmosphere, out float north, out WaterState waterState, out List<V4.MarkerBlock> markers)
        {
            // Only the path and a dummy tracker carry meaning here. The board, the settings and
            // the marker list all come back through the out parameters.
            return LegacyBoardFileLoader.LoadLegacyFromPersistenceFile(path, null, null, null, null,
                new DummyBoardModificationTracker(), default,
                out board, out matColorIndex, out atmosphere, out north, out waterState, out markers);
        }

        [Fact]
        public void AVersion4BoardIsReadIntoTheCurrentBoard()
        {
            var door = StateMachineTests.PackDoor(StateMachineTests.DoorGraph());
            var doorId = ContentAddressTests.ContentId.Value;
            // The door is registered in AssetDb, so the loaded script state can link to its
            // PlaceableData. The finally block removes it again.
            AssetDb.Placeables[doorId] = door.TakeView();
            string path;
            using (var bytes = new NativeList<byte>(1024, Allocator.Persistent))
            {
                WriteV4Board(new Writer(bytes), doorId);
                path = WriteFile(bytes);
            }
            Board board = null;
            try
            {
                var result = Load(path, out board, out var matColorIndex, out var atmosphere, out var north, out var water, out var markers);

                Assert.Equal(PersistDeserializeResult.Success, result);
                Assert.True(board.TryGetZone(ZoneCoord, out var zone));
                var layout = Assert.Single(zone.InactiveSet.Layouts.AsArray().ToArray());
                Assert.Equal(doorId, layout.AssetId);
                Assert.Equal(2, layout.AssetCount);
                var placeables = zone.InactiveSet.Placeables.FullAsArray();
                Assert.Equal(2, placeables.Length);
                // The asserted origins imply a zone origin of (16, 0, 32) for zone (1, 0, 2).
                // Adding 1.5 and 2.5 gives (17.5, 0, 34.5). The second door, at 4.5, gives x 20.5.
                Assert.Equal(new float3(17.5f, 0, 34.5f), placeables[0].WorldOrigin);
                Assert.Equal(new float3(20.5f, 0, 34.5f), placeables[1].WorldOrigin);
                Assert.Equal(1, placeables[1].ScriptIndex);

                Assert.True(zone.StateMachineManager.TryGetState(new UniqueScriptId(15, 1), out var opened));
                Assert.Equal(1, opened.ExecutionState.ExecutionStateCode);
                Assert.Equal(2.5f, opened.LocalTimeStartTime);
                // The loaded state links back to the door's data, and that data has its
                // state-machine script.
                Assert.True(opened.PlaceableData.Value.StateMachineScript.Value.HasStateMachineScript);
                Assert.Equal(doorId, opened.PlaceableData.Value.Id);
                Assert.True(zone.StateMachineManager.TryGetState(new UniqueScriptId(15, 0), out var closed));
                Assert.Equal(0, closed.ExecutionState.ExecutionStateCode);

                Assert.Equal(1, board.GetHideStateForItemAtPosition(new float3(20, 1, 36)));
                Assert.Equal(0, board.GetHideStateForItemAtPosition(new float3(50, 1, 50)));
                Assert.True(board.TryGetGmBlock(TextId, out var block));
                Assert.Equal("Beware of the door", Assert.IsType<TextBlock>(block).Text);
                // No markers were written, so the list is empty, but it is not null.
                Assert.Empty(markers);

                Assert.Equal(1.25f, atmosphere.exposure);
                Assert.Equal(3, matColorIndex);
                Assert.Equal(2, water.WaterKind);
                Assert.Equal(1.5f, water.WaterDepth);
                Assert.Equal(90f, north);
            }
            finally
            {
                board?.Dispose();
                AssetDb.Placeables.Remove(doorId);
                door.Dispose();
                File.Delete(path);
            }
        }

        [Fact]
        public void ABoardFromANewerVersionIsRefusedWithoutBeingRead()
        {
            string path;
            using (var bytes = new NativeList<byte>(64, Allocator.Persistent))
            {
                // The header carries the current version and has no body after it. Reading past
                // the header would therefore fail instead of returning a clean refusal.
                WriteHeader(new Writer(bytes), Board.VERSION);
                path = WriteFile(bytes);
            }
            try
            {
                var result = Load(path, out var board, out _, out _, out _, out _, out var markers);

                Assert.Equal(PersistDeserializeResult.NewerVersionError, result);
                // After a refusal, both the board and the marker list are left null.
                Assert.Null(board);
                Assert.Null(markers);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void V4AtmospheresThatDifferOnlyInExposureAreNotEqual()
        {
            // Exposure is the only field that differs, so the inequality shows it takes part in
            // the comparison.
            Assert.NotEqual(new V4.AtmosphereData { exposure = 1f }, new V4.AtmosphereData { exposure = 1.25f });
        }
    }
}
