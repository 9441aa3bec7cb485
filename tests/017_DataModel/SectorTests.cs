/*
 * Round-trips one zone's sector through the same save and load paths that upload and download use,
 * and checks that placeables, hide volumes, text blocks and fog survive. SaveSector collates the
 * sector into a SectorSerializer and writes it to a temporary folder under its MD5 name. It then
 * reads the file back and decompresses it with MiniZ. LoadSector checks the header's version and
 * additive flag before handing the reader to the board. The tests cover a full persist file, a
 * persist file followed by an additive file, and hide volumes that must be skipped on load.
 */
using System.IO;
using System.Linq;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using NetMiniZ;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static BrSerialize;

namespace Tests017
{
    public class SectorTests
    {
        private static readonly NGuid TextId = new NGuid("5ec70000-0000-4000-8000-000000000017");

        /// <summary>
        /// Builds Bounds from corners instead of centre and size. For example, (7,-1,1) to (10,3,4)
        /// gives a centre of (8.5,1,2.5) and extents of (1.5,2,1.5).
        /// </summary>
        private static Bounds MinMax(float3 min, float3 max)
        {
            var bounds = new Bounds();
            bounds.SetMinMax(min, max);
            return bounds;
        }

        /// <summary>
        /// The sector of zone (0,0,0) saved as the sector upload does (SectorSerializer, to a file
        /// named by its hash), read back from that file as the sector download does.
        /// </summary>
        private static (SubBoardSectorId id, byte[] data) SaveSector(Board board, bool fullPersist)
        {
            Assert.True(board.TryGetZone(0, 0, 0, out var zone));
            var dir = Directory.CreateTempSubdirectory("sector").FullName;
            try
            {
                byte[] file;
                using (var serializer = new SectorSerializer(board, zone.SubBoardSectorId, fullPersist))
                {
                    // Collation has to fill the serializer before StartSerializing. fullPersist
                    // picks between the persist content and the additive content that the second
                    // test loads separately.
                    board.GetSector(zone.SubBoardSectorId).CollateForPersistence(serializer, fullPersist, default);
                    serializer.StartSerializing(dir, true);
                    // Complete is called before CompletedSuccessfully and Md5Hash are read, and
                    // the file's name is that hash.
                    serializer.Complete();
                    Assert.True(serializer.CompletedSuccessfully);
                    file = File.ReadAllBytes(Path.Combine(dir, serializer.Md5Hash.ToString()));
                }
                using var compressed = new NativeArray<byte>(file, Allocator.Temp);
                // file.Length is only a starting capacity, and the list grows if the decompressed
                // data is larger.
                using var data = new NativeList<byte>(file.Length, Allocator.Persistent);
                using var temp = MiniZ.MakeDecompressTempBuffer(Allocator.Persistent);
                Assert.Equal(MiniZ.CompressResult.OK, MiniZ.Decompress(compressed, data, temp).Status);
                // The result is copied to a managed array because every native buffer here is
                // disposed on return.
                return (zone.SubBoardSectorId, data.AsArray().ToArray());
            }
            finally
            {
                // The recursive delete runs even when an assertion throws, so no temporary folders
                // are left behind.
                Directory.Delete(dir, true);
            }
        }

        private static Board.ChangeKind LoadSector(Board board, (SubBoardSectorId id, byte[] data) file, Board.DeserializeApproach approach)
        {
            using var data = new NativeArray<byte>(file.data, Allocator.Persistent);
            var reader = new Reader();
            reader.Reset(data, 0);
            // The header read advances the reader, so the additive flag read next sits right after
            // it, and the board then reads from that position.
            Sector.DeserializeSectorHeaderAndAdvance(reader, out var version);
            reader.Read(out bool isAdditive);
            Assert.Equal(5u, version);
            Assert.Equal(approach == Board.DeserializeApproach.ApplyAdditively, isAdditive);
            return board.DeserializePersistedSectorIntoBoard(file.id, reader, approach);
        }

        /// <summary>
        /// Lists the inactive placeables of zones (0,0,0) and (1,0,0) as sorted "origin rotation"
        /// strings, so the comparison does not depend on order. A zone that does not exist adds
        /// nothing.
        /// </summary>
        private static string[] Saved(Board board) => new[] { new short3(0, 0, 0), new short3(1, 0, 0) }
            .SelectMany(c => board.TryGetZone(c, out var zone) ? zone.InactiveSet.Placeables.FullAsArray().ToArray() : new Placeable[0])
            .Select(p => $"{p.WorldOrigin} {p.Rotation}").OrderBy(k => k).ToArray();

        /// <summary>Tiles in zones 0 and 1, a turned prop in a hide volume, a text block and fog.</summary>
        private static TestBoard FilledBoard()
        {
            var t = new TestBoard();
            // Three tiles plus the prop give the four placeables that AssertHoldsAllOf expects.
            t.Board.AddAssets(TestBoard.Tile, new float3(12, 0, 0), new short3(3, 1, 1), 0);
            t.Board.AddAsset(PlaceableKind.Prop, TestBoard.Prop, new float3(8.5f, 0.5f, 2.5f), 90, ShaderState.DropInAnimationKind.Place);
            // The box from (7,-1,1) to (10,3,4) holds the prop's origin (8.5,0.5,2.5), so the
            // prop's hide state reads 1 when the volume is present.
            t.Board.AddHideVolume(new HideVolume(MinMax(new float3(7, -1, 1), new float3(10, 3, 4)), 1));
            t.Board.AddGmBlock(new TextBlock { Id = TextId, Position = new float3(20, 0, 3), Text = "Here be dragons" });
            t.Board.AddFog(MinMax(new float3(2, 0, 3), new float3(6, 2, 6)));
            // The step applies the queued additions before anything is saved.
            t.Step();
            return t;
        }

        private static void AssertHoldsAllOf(TestBoard t, Board loaded)
        {
            var placed = t.Placed().Select(p => $"{p.placeable.WorldOrigin} {p.placeable.Rotation}").OrderBy(k => k).ToArray();
            Assert.Equal(4, placed.Length);
            Assert.Equal(placed, Saved(loaded));
            Assert.Equal(1, loaded.GetHideStateForItemAtPosition(new float3(8.5f, 0.5f, 2.5f)));
            Assert.True(loaded.TryGetGmBlock(TextId, out var block));
            Assert.Equal("Here be dragons", Assert.IsType<TextBlock>(block).Text);
            // NotNull comes first so that the equality below cannot pass with both sides null.
            Assert.NotNull(FogTests.FogRows(loaded, new short3(0, 0, 0)));
            Assert.Equal(FogTests.FogRows(t.Board, new short3(0, 0, 0)), FogTests.FogRows(loaded, new short3(0, 0, 0)));
        }

        [Fact]
        public void ASectorSavedAndLoadedKeepsItsPlaceablesHideVolumesBlocksAndFog()
        {
            using var t = FilledBoard();
            using var loaded = new TestBoard();

            LoadSector(loaded.Board, SaveSector(t.Board, true), Board.DeserializeApproach.ApplyAll);

            AssertHoldsAllOf(t, loaded.Board);
        }

        [Fact]
        public void APersistFileLeavesHideVolumesAndBlocksToTheAdditiveFileThatFollows()
        {
            using var t = FilledBoard();
            using var loaded = new TestBoard();
            var persist = SaveSector(t.Board, true);
            var additive = SaveSector(t.Board, false);

            // With this approach the persist file leaves out hide volumes and blocks, so the prop
            // reads hide state 0 and the text block is missing until the additive file is applied.
            LoadSector(loaded.Board, persist, Board.DeserializeApproach.ExcludeThingsThatWillBeInAnAdditiveFile);
            Assert.Equal(0, loaded.Board.GetHideStateForItemAtPosition(new float3(8.5f, 0.5f, 2.5f)));
            Assert.False(loaded.Board.TryGetGmBlock(TextId, out _));

            LoadSector(loaded.Board, additive, Board.DeserializeApproach.ApplyAdditively);
            AssertHoldsAllOf(t, loaded.Board);
        }

        [Fact]
        public void ASavedHideVolumeRemovedMeanwhileOrLookingWrongIsNotLoaded()
        {
            using var t = new TestBoard();
            t.Board.AddAssets(TestBoard.Tile, new float3(12, 0, 0), new short3(1, 1, 1), 0);
            var removed = new HideVolume(MinMax(new float3(1, -1, 1), new float3(4, 3, 4)), 1);
            t.Board.AddHideVolume(removed);
            // A state past 1, as when shape data was written in its place.
            t.Board.AddHideVolume(new HideVolume(MinMax(new float3(7, -1, 1), new float3(10, 3, 4)), 2));
            t.Step();
            using var loaded = new TestBoard();
            // The loaded board removes this volume's id before the load. The saved copy must then
            // not bring the volume back.
            loaded.Board.RemoveHideVolume(removed.Id);
            loaded.Step();

            // Skipping volumes still makes the load report an additive change.
            Assert.Equal(Board.ChangeKind.Additive, LoadSector(loaded.Board, SaveSector(t.Board, true), Board.DeserializeApproach.ApplyAll));

            // (2,0,2) lies inside the removed box from (1,-1,1) to (4,3,4), and the prop's
            // position lies inside the state-2 box. Both reading 0 shows that neither volume was
            // applied.
            Assert.Equal(0, loaded.Board.GetHideStateForItemAtPosition(new float3(2, 0, 2)));
            Assert.Equal(0, loaded.Board.GetHideStateForItemAtPosition(new float3(8.5f, 0.5f, 2.5f)));
        }
    }
}
