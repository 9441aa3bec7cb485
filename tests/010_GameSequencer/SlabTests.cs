using System.Linq;
using Bounce.TaleSpire.AssetManagement;
using DataModel;
using Tests017;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace Tests010
{
    [Collection("010_GameSequencer")]
    public class SlabTests
    {
        /// <summary>
        /// A slab as the clipboard carries it: a 2 by 1 tile and a prop standing on it 1.5 along x and 0.5
        /// along z from the tile's corner (TestBoard's Tile and Prop).
        /// </summary>
        private const string TileAndProp = "```H4sIAAAAAAAAAzv369xFJgYmBgYGQQYGBkYGCADRIAwSA8khi8HANIYTDArMICYALUVMp0QAAAA=```";

        private static Bounds MinMax(float3 min, float3 max)
        {
            var bounds = new Bounds();
            bounds.SetMinMax(min, max);
            return bounds;
        }

        [Fact]
        public void ASlabStringPastedAndCopiedBackIsTheSameString()
        {
            using var s = new BoardSession();
            // The text read as the builder's paste (TryPaste) reads it, and the slab spawned from the clipboard at once.
            Assert.Equal(PushStringToTsClipboardResult.Success, BoardSessionManager.Board.PushStringToTsClipboard(TileAndProp));
            var slab = Slab.Spawn(s.Board.GetMostRecentCopied_LocalOnly());
            try
            {
                // The slab's point is the bottom centre of its bounds (x 0 to 2, z 0 to 1 from the tile's corner).
                slab.Transform.position = new Vector3(9, 0, 8.5f);
                slab.Paste();
                s.Step();

                var placed = TestBoard.Placed(s.Board);
                Assert.Equal(new float3(8, 0, 8), placed.Single(p => p.assetId == TestBoard.Tile).placeable.WorldOrigin);
                Assert.Equal(new float3(9.5f, 0.5f, 8.5f), placed.Single(p => p.assetId == TestBoard.Prop).placeable.WorldOrigin);

                BoardBuilder.CopyAssetsInSelection(BoardBuilder.MakeSelectionAtPointInTime(MinMax(new float3(7.5f, -0.5f, 7.5f), new float3(10.5f, 2, 9.5f))));
                s.Step();
                s.Step();
                Assert.Equal(TileAndProp, DirtyClipboardHelper.PullFromClipboard());
            }
            finally
            {
                slab.Dispose();
            }
        }

        [Fact]
        public void ARotatedSlabPastesTurnedAboutItsOriginOnTheTileGrid()
        {
            using var s = new BoardSession();
            // A copy made on the board first: the text read after it is what the paste places.
            BoardBuilder.AddAsset(PlaceableKind.Prop, TestBoard.Prop, new float3(-20.5f, 0, -20.5f), 0);
            s.Step();
            BoardBuilder.CopyAssetsInSelection(BoardBuilder.MakeSelectionAtPointInTime(MinMax(new float3(-21, -0.5f, -21), new float3(-20, 2, -20))));
            s.Step();
            s.Step();
            BoardSessionManager.Board.PushStringToTsClipboard(TileAndProp);
            var slab = Slab.Spawn(s.Board.GetMostRecentCopied_LocalOnly());
            try
            {
                // A quarter turn (x goes to -z): the tile's corner, 1 back along x and 0.5 along z from the
                // slab's point, comes 0.5 back along x and 1 along z; off the grid, it snaps to whole units.
                slab.Transform.position = new Vector3(9.3f, 0.1f, 8.1f);
                slab.Rotate90();
                slab.Paste();
                s.Step();

                var placed = TestBoard.Placed(s.Board).Where(p => p.placeable.WorldOrigin.x > 0).ToList();
                var tile = placed.Single(p => p.assetId == TestBoard.Tile).placeable;
                Assert.Equal(6, tile.Rotation);
                Assert.Equal(new float3(9, 0, 7), tile.WorldOrigin);
                Assert.Equal(new float3(9.5f, 0.5f, 7.5f), placed.Single(p => p.assetId == TestBoard.Prop).placeable.WorldOrigin);
            }
            finally
            {
                slab.Dispose();
            }
        }

        [Theory]
        [InlineData("~~~H4sIAAAAAAAAAzv369xFJgYmBgYGQQYGBkYGCADRIAwSA8khi8HANIYTDArMICYALUVMp0QAAAA=~~~")] // a slab in other marks
        [InlineData("```not base64```")]
        [InlineData("```aGVsbG8gd29ybGQ=```")] // base64, but no gzip
        public void TextThatIsNoSlabIsRefusedAndNothingIsPasted(string text)
        {
            using var s = new BoardSession();
            Assert.Equal(PushStringToTsClipboardResult.Failure, BoardSessionManager.Board.PushStringToTsClipboard(text));
            s.Step();
            Assert.Null(s.Board.GetMostRecentCopied_LocalOnly());
        }

        [Fact]
        public void ASlabOverTheSizeLimitIsRefusedAsTooLarge()
        {
            using var s = new BoardSession();
            var compressed = new byte[Copied.COMPRESSED_SIZE_LIMIT + 1];
            new System.Random(1).NextBytes(compressed);
            Assert.Equal(PushStringToTsClipboardResult.TooLarge, BoardSessionManager.Board.PushStringToTsClipboard("```" + System.Convert.ToBase64String(compressed) + "```"));
        }
    }
}
