using Start;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// The board played as a player plays it, in the game as the start runs it (each test a <see cref="GameWorld"/> of
    /// its own): the stand-in mouse given input between frames reaches the board's tools through the game's input
    /// actions; a new board replaces the one joined.
    /// </summary>
    public class BoardInputTests
    {
        [Fact]
        public void TheMouseRayAndClicksReachTheBoardTools()
        {
            using var world = new GameWorld();
            world.Run(typeof(BoardInputTests), nameof(MouseRayAndClicks));
        }

        [Fact]
        public void ANewBoardReplacesTheOneJoined()
        {
            using var world = new GameWorld();
            world.Run(typeof(BoardInputTests), nameof(NewBoard));
        }

        static void MouseRayAndClicks()
        {
            Game.JoinNewCampaign("Keep of Clicks");
            Camera camera = CameraController.GetCamera();

            // The cursor (the hardware one, as the settings may choose) at the centre of the screen that Startup
            // sized: the mouse ray is the camera's forward.
            MouseManager.UseHardwareCursor(true);
            InputState.Change(Mouse.current.position, new Vector2(Screen.width / 2f, Screen.height / 2f));
            Game.Frames(1);
            Assert.True(Vector3.Angle(CameraController.GetCameraRay().direction, camera.transform.forward) < 0.1f);

            // A tool puts the cursor on a point of the board: the mouse ray then passes through it.
            var point = new float3(3f, 0f, 4f);
            MouseManager.SetCursorWorldPosition(point);
            Ray ray = CameraController.GetCameraRay();
            Assert.True(Vector3.Cross(ray.direction, (Vector3)point - ray.origin).magnitude < 0.01f);

            // A hide volume drawn as a GM draws it: press, drag and release (its floor), then a click (its height);
            // the tool then hands over to the hide volume editor.
            AddTool<GMCreateHideVolumeBoardTool>();
            AddTool<GMEditHideVolumeBoardTool>();
            // The build plane the tool manager's clicks measure against, as the builder scene will give it.
            if (BoardToolManager.BuildPlane == null)
                SceneBuild.Set(BoardToolManager.Instance, "_buildPlane", SceneBuild.Object("BuildPlane", BoardToolManager.Instance.transform, typeof(BuildPlane)).GetComponent<BuildPlane>());
            BoardToolManager.Instance.SwitchToTool<GMCreateHideVolumeBoardTool>();
            Game.Frames(1);
            ButtonControl left = Mouse.current.leftButton;
            InputState.Change(left, 1f);
            for (int i = 0; i < 20; i++)
            {
                InputState.Change(Mouse.current.position, new Vector2(Screen.width / 2f + i * 4, Screen.height / 2f));
                Game.Frames(1);
            }
            InputState.Change(left, 0f);
            Game.Frames(2);
            Assert.IsType<GMCreateHideVolumeBoardTool>(BoardToolManager.CurrentTool);
            InputState.Change(left, 1f);
            Game.Frames(1);
            InputState.Change(left, 0f);
            Game.Frames(2);
            Assert.IsType<GMEditHideVolumeBoardTool>(BoardToolManager.CurrentTool);
        }

        static void NewBoard()
        {
            Game.JoinNewCampaign("Keep of Boards");
            var first = BoardSessionManager.CurrentBoardInfo.Id;
            // The GM's boards panel's new board button: the board joined is left (its creatures cleared) for a new one.
            CampaignSessionManager.NewBoard();
            Game.Until(() => BoardSessionManager.InBoard && !BoardSessionManager.CurrentBoardInfo.Id.Equals(first), "the new board's session is Active");
        }

        /// <summary>A board tool the tool manager does not hold yet, as the builder scene would hold it.</summary>
        static void AddTool<T>() where T : BoardTool
        {
            if (BoardToolManager.Instance.GetTool<T>() != null) return;
            SceneBuild.Object(typeof(T).Name, BoardToolManager.Instance.transform, typeof(T));
        }
    }
}
