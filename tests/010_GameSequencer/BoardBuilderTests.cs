using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Tests017;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.LowLevel;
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

        /// <summary>Fog added over a region, as the tiles tool adds it: its mesh object leaves the scene with the board.</summary>
        [Fact]
        public void TheFogMeshLeavesTheSceneWithTheBoard()
        {
            GameObject fog;
            using (var s = new BoardSession())
            {
                var bounds = new Bounds();
                bounds.SetMinMax(new Vector3(2, 0, 2), new Vector3(4, 1, 4));
                s.Board.AddFog(bounds);
                s.Step();
                fog = System.Array.Find(Object.FindObjectsOfType<MeshFilter>(), f => f.name.StartsWith("FoW(")).gameObject;
            }
            PlayerLoop.RunFrame();
            Assert.True(fog == null);
        }

        /// <summary>
        /// Ctrl+Z tapped on the stand-in keyboard undoes through the game's Undo action (its tap); a handler of
        /// the key that throws is logged, as the engine logs it, and the key goes on undoing.
        /// </summary>
        [Fact]
        public void CtrlZTappedUndoesEvenAfterAHandlerOfItThrew()
        {
            using var s = new BoardSession();
            var tools = new GameObject("BoardToolManager").AddComponent<BoardToolManager>();
            var controls = new GameObject("ControllerManager").AddComponent<ControllerManager>();
            System.Action<InputAction.CallbackContext> broken = _ => throw new System.InvalidOperationException("a handler that throws");
            try
            {
                LocalClient.IsInGmMode = true;
                BoardBuilder.State.Msg<BoardBuilder.Mode.Enable>();
                BoardBuilder.AddAsset(PlaceableKind.Tile, TestBoard.Tile, new float3(2, 0, 2), 0);
                BoardBuilder.AddAsset(PlaceableKind.Tile, TestBoard.Tile, new float3(4, 0, 2), 0);
                s.Step();
                ControllerManager.ToolControls.Undo.OnPerformed += broken;

                CtrlZ();
                s.Step();
                Assert.Single(TestBoard.Placed(s.Board));
                CtrlZ();
                s.Step();
                Assert.Empty(TestBoard.Placed(s.Board));
            }
            finally
            {
                ControllerManager.ToolControls.Undo.OnPerformed -= broken;
                BoardBuilder.State.Msg<BoardBuilder.Mode.Disable>();
                LocalClient.IsInGmMode = false;
                Object.DestroyImmediate(controls.gameObject);
                Object.DestroyImmediate(tools.gameObject);
            }
        }

        /// <summary>Ctrl held, Z pressed and released a frame later.</summary>
        private static void CtrlZ()
        {
            var ctrl = (ButtonControl)Keyboard.current["leftCtrl"];
            var z = (ButtonControl)Keyboard.current["z"];
            InputState.Change(ctrl, 1f);
            InputState.Change(z, 1f);
            PlayerLoop.RunFrame();
            InputState.Change(z, 0f);
            InputState.Change(ctrl, 0f);
        }
    }
}
