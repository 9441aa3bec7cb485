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
            // The text read as the builder's paste reads it; the slab comes once the board has sent it.
            Assert.Equal(PushStringToTsClipboardResult.Success, BoardSessionManager.Board.PushStringToTsClipboard(TileAndProp));
            s.Step();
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
    }
}
