using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using Start;

namespace Tests.Start
{
    /// <summary>
    /// Jobs on a joined board that the start's Systems and Builder scenes hold up: the camera moved by keys, a board name
    /// too short to take.
    /// </summary>
    public class BoardSceneTests
    {
        [Fact]
        public void TheCameraMovesAndTurnsByKeys() { using var world = new GameWorld(); world.Run(typeof(BoardSceneTests), nameof(MoveCamera)); }

        static void MoveCamera()
        {
            Game.JoinNewCampaign("Camera Keys");
            Game.Frames(10);
            Vector3 start = CameraController.Position;

            // W pans forward, the way the camera faces (+z before it is turned).
            Game.Key("w", true);
            Game.Frames(10);
            Game.Key("w", false);
            Game.Frames(30);
            Vector3 moved = CameraController.Position;
            Assert.True(moved.z - start.z > 1f, $"from {start} to {moved}");
            Assert.Equal(start.x, moved.x, 2);

            // The camera looks down at the point it moves about: a ray through the screen's centre meets the board mat
            // there.
            Vector3 lens = CameraController.CameraPosition;
            Assert.True(lens.y > 1f && lens.z < moved.z, $"camera at {lens}, looking at {moved}");
            Camera camera = CameraController.GetCamera();
            Ray ray = camera.ScreenPointToRay(new Vector2(camera.pixelWidth / 2f, camera.pixelHeight / 2f));
            Assert.True(CameraController.Raycast.GetRayPoint(ray, out BouncePhysics.HitInfo hit, BouncePhysicsLayers.QueryAll), "the ray meets the board");
            Assert.True(math.distance(hit.point, (float3)moved) < 2f && hit.normal.y > 0.99f, $"hit {hit.point} facing {hit.normal}, camera on {moved}");

            // E turns the camera about the point it looks at.
            Game.Key("e", true);
            Game.Frames(20);
            Game.Key("e", false);
            Game.Frames(30);
            Vector3 forward = CameraController.Forward;
            Assert.True(Mathf.Abs(forward.x) > 0.2f, $"forward {forward}");
            Assert.Equal(moved, CameraController.Position);
        }

        [Fact]
        public void ABoardNameTooShortIsNotTaken() { using var world = new GameWorld(); world.Run(typeof(BoardSceneTests), nameof(RenameBoard)); }

        static void RenameBoard()
        {
            Game.JoinNewCampaign("Board Names");
            string name = BoardSessionManager.CurrentBoardInfo.BoardName;

            // The board name's rename button asks for the name; an empty one keeps the dialog open and the name, and the
            // player cancels.
            BoardName.Instance.RenameBoard();
            var dialog = Object.FindObjectOfType<SystemMessageTextField>();
            Assert.Equal(name, SceneBuild.Field<TMP_InputField>(dialog, "_input").text);
            SceneBuild.Field<TMP_InputField>(dialog, "_input").text = "";
            dialog.PressAcceptBtn();
            Game.Frames(30);
            Assert.True(dialog.isActiveAndEnabled);
            Assert.Equal(name, BoardSessionManager.CurrentBoardInfo.BoardName);

            dialog.PressCancelBtn();
            Game.Frames(30);
            Assert.False(dialog.isActiveAndEnabled);
            Assert.Equal(name, BoardSessionManager.CurrentBoardInfo.BoardName);
        }
    }
}
