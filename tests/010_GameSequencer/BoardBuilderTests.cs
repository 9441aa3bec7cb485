using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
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
        public void TheFirstTileOfAPlaceableNotYetLoadedIsPresentedOnceItLoads()
        {
            using var s = new BoardSession();
            // A placeable of a pack's index, reserved with the placeable manager and not loaded yet.
            var id = TestBoard.MakePlaceable(new NGuid(new uint4(17, 30, 0, 1)), PlaceableKind.Tile, new Bounds(new Vector3(0.5f, 0.25f, 0.5f), new Vector3(1, 0.5f, 1)));
            PlaceableManager.GetInternalPlaceableData(out var assetInfo, out var infoMap, out _);
            PlaceableManager.ReservePlaceable(assetInfo, infoMap, ref AssetDb.GetPlaceableData(id).Value);
            BoardBuilder.AddAsset(PlaceableKind.Tile, id, new float3(2, 0, 2), 0);
            s.Step();

            // Presented frame by frame as the session does: the first asks for the placeable's load, a later one
            // presents it loaded.
            for (var frame = 0; frame < 3; frame++)
            {
                var result = s.Board.Materialize();
                Assert.True(result == DataModel.BoardUpdateResult.Success, $"{result}: {s.Board.LastException}");
                UnityEngine.LowLevel.PlayerLoop.RunFrame();
            }
            Assert.True(PlaceableManager.PlaceableIsRegistered(id));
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
