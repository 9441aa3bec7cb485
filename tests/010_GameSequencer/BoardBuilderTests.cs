using Bounce.TaleSpire.AssetManagement;
using Tests017;
using Unity.Mathematics;
using UnityEngine;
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

        [Fact]
        public void UndoTakesTheTileOffInBuildModeOnly()
        {
            using var s = new BoardSession();
            var tools = new GameObject("BoardToolManager").AddComponent<BoardToolManager>();
            try
            {
                BoardBuilder.AddAsset(PlaceableKind.Tile, TestBoard.Tile, new float3(2, 0, 2), 0);
                s.Step();

                BoardBuilder.Undo();
                s.Step();
                Assert.Single(TestBoard.Placed(s.Board));

                // A player who is no game master stays out of build mode; a game master enters it.
                BoardBuilder.State.Msg<BoardBuilder.Mode.Enable>();
                Assert.False(BoardBuilder.InBuilderMode);
                LocalClient.IsInGmMode = true;
                BoardBuilder.State.Msg<BoardBuilder.Mode.Enable>();
                Assert.True(BoardBuilder.InBuilderMode);
                BoardBuilder.Undo();
                s.Step();
                Assert.Empty(TestBoard.Placed(s.Board));
            }
            finally
            {
                BoardBuilder.State.Msg<BoardBuilder.Mode.Disable>();
                LocalClient.IsInGmMode = false;
                Object.DestroyImmediate(tools.gameObject);
            }
        }
    }
}
