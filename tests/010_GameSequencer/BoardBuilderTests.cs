using Bounce.TaleSpire.AssetManagement;
using Tests017;
using Unity.Mathematics;
using Xunit;

namespace Tests010
{
    [Collection("010_GameSequencer")]
    public class BoardBuilderTests
    {
        [Fact]
        public void ATileAddedThroughTheBuilderIsOnTheBoard()
        {
            using var s = new BoardSession();
            BoardBuilder.AddAsset(PlaceableKind.Tile, TestBoard.Tile, new float3(2, 0, 2), 0);
            s.Step();

            // Committed by the host with its first id for a new board (reset to the board's 0, it skips 1).
            Assert.Equal(2ul, s.Board.MostRecentGlobalId);
            var placed = Assert.Single(TestBoard.Placed(s.Board));
            Assert.Equal(TestBoard.Tile, placed.assetId);
            Assert.Equal(new float3(2, 0, 2), placed.placeable.WorldOrigin);
        }
    }
}
