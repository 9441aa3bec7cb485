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

        private static Bounds MinMax(float3 min, float3 max)
        {
            var bounds = new Bounds();
            bounds.SetMinMax(min, max);
            return bounds;
        }

        /// <summary>
        /// Saves the sector of zone (0,0,0) as the sector upload does (SectorSerializer, full
        /// persist, to a file named by its hash) and reads the file back as the sector download
        /// does into a new board.
        /// </summary>
        private static Board SaveAndLoadSector(Board board, TestBoardPresentation presentation)
        {
            Assert.True(board.TryGetZone(0, 0, 0, out var zone));
            var id = zone.SubBoardSectorId;
            var dir = Directory.CreateTempSubdirectory("sector").FullName;
            try
            {
                byte[] file;
                using (var serializer = new SectorSerializer(board, id, true))
                {
                    board.GetSector(id).CollateForPersistence(serializer, true, default);
                    serializer.StartSerializing(dir, true);
                    serializer.Complete();
                    Assert.True(serializer.CompletedSuccessfully);
                    file = File.ReadAllBytes(Path.Combine(dir, serializer.Md5Hash.ToString()));
                }

                using var compressed = new NativeArray<byte>(file, Allocator.Temp);
                using var data = new NativeList<byte>(file.Length, Allocator.Persistent);
                using var temp = MiniZ.MakeDecompressTempBuffer(Allocator.Persistent);
                Assert.Equal(MiniZ.CompressResult.OK, MiniZ.Decompress(compressed, data, temp).Status);
                var reader = new Reader();
                reader.Reset(data, 0);
                Sector.DeserializeSectorHeaderAndAdvance(reader, out var version);
                reader.Read(out bool isAdditive);
                Assert.Equal(5u, version);
                Assert.False(isAdditive);

                var copy = Board.CreateTestBoard(TestBoard.Local, presentation);
                copy.DeserializePersistedSectorIntoBoard(id, reader, Board.DeserializeApproach.ApplyAll);
                return copy;
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static string[] Saved(Board board) => new[] { new short3(0, 0, 0), new short3(1, 0, 0) }
            .SelectMany(c => board.TryGetZone(c, out var zone) ? zone.InactiveSet.Placeables.FullAsArray().ToArray() : new Placeable[0])
            .Select(p => $"{p.WorldOrigin} {p.Rotation}").OrderBy(k => k).ToArray();

        [Fact]
        public void ASectorSavedAndLoadedKeepsItsPlaceablesHideVolumesBlocksAndFog()
        {
            using var t = new TestBoard();
            t.Board.AddAssets(TestBoard.Tile, new float3(12, 0, 0), new short3(3, 1, 1), 0);
            t.Board.AddAsset(PlaceableKind.Prop, TestBoard.Prop, new float3(8.5f, 0.5f, 2.5f), 90, ShaderState.DropInAnimationKind.Place);
            t.Board.AddHideVolume(new HideVolume(MinMax(new float3(7, -1, 1), new float3(10, 3, 4)), 1));
            t.Board.AddGmBlock(new TextBlock { Id = TextId, Position = new float3(20, 0, 3), Text = "Here be dragons" });
            t.Board.AddFog(MinMax(new float3(2, 0, 3), new float3(6, 2, 6)));
            t.Step();
            var placed = t.Placed().Select(p => $"{p.placeable.WorldOrigin} {p.placeable.Rotation}").OrderBy(k => k).ToArray();
            Assert.Equal(4, placed.Length);

            using var presentation = new TestBoardPresentation();
            using var copy = SaveAndLoadSector(t.Board, presentation);

            Assert.Equal(placed, Saved(copy));
            Assert.Equal(1, copy.GetHideStateForItemAtPosition(new float3(8.5f, 0.5f, 2.5f)));
            Assert.True(copy.TryGetGmBlock(TextId, out var block));
            Assert.Equal("Here be dragons", Assert.IsType<TextBlock>(block).Text);
            Assert.Equal(FogTests.FogRows(t.Board, new short3(0, 0, 0)), FogTests.FogRows(copy, new short3(0, 0, 0)));
            Assert.NotNull(FogTests.FogRows(copy, new short3(0, 0, 0)));
        }
    }
}
