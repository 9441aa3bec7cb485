using System.Collections.Generic;
using System.Linq;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using Start;

namespace Tests.Start
{
    /// <summary>
    /// Jobs on a joined board that the start's Systems and Builder scenes hold up: the camera moved by keys, the board
    /// given back on a second join, a hide volume drawn, a ruler measured, a board renamed
    /// (an empty name not taken).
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
        public void ASavedBoardGetsItsSectorsBackOnTheSecondJoin() { using var world = new GameWorld(); world.Run(typeof(BoardSceneTests), nameof(JoinAgain)); }

        static void JoinAgain()
        {
            Game.JoinNewCampaign("Second Join");
            // A Stone Floor of the shipped pack.
            BoardBuilder.AddAsset(PlaceableKind.Tile, Floor, new float3(2, 0, 2), 0);
            Game.Until(() => Floors() == 1, "the tile is on the board");
            var board = BoardSessionManager.CurrentBoardInfo.Id;

            // Back to the main menu (the exit menu's Yes): the GM's board is saved on leaving.
            GameMaster.ReturnToLoginScene();
            Game.Until(() => Object.FindObjectOfType<CampaignUIListItem>() != null, "the main menu lists the campaign");
            Game.Frames(1);
            Object.FindObjectOfType<CampaignUIListItem>().Click();
            Game.Frames(1);
            Object.FindObjectOfType<HostOrJoin>().PlayButton();
            Game.Until(() => BoardSessionManager.InBoard, "the board's session is Active again", 3600);

            Assert.Equal(board, BoardSessionManager.CurrentBoardInfo.Id);
            Game.Until(() => Floors() == 1, "the tile is back on the board");
        }

        static readonly NGuid Floor = Tests015.ShippedPack.Floor.Value;

        /// <summary>The Stone Floors in the zones about the origin: placed by a client, or loaded from a sector.</summary>
        static int Floors()
        {
            int count = 0;
            var sets = new List<IAssetSet>();
            for (short x = -1; x <= 1; x++)
            for (short y = -1; y <= 1; y++)
            for (short z = -1; z <= 1; z++)
            {
                if (!BoardSessionManager.Board.TryGetZone(x, y, z, out var zone)) continue;
                sets.Clear();
                zone.ProvideActiveAssetSets(sets);
                foreach (IAssetSet set in sets)
                {
                    IEnumerable<PlaceableLayout> layouts = set is ClientZoneData placed ? placed.ActiveLayouts
                        : set is InactiveZoneData loaded && loaded.Layouts.IsCreated ? loaded.Layouts.ToArray() : new PlaceableLayout[0];
                    count += layouts.Where(l => l.AssetId == Floor && !l.IsDisabled).Sum(l => (int)l.AssetCount);
                }
            }
            return count;
        }

        /// <summary>The GM overlay's hide volume button; then press, drag and let go (its floor), and a click (its height).</summary>
        internal static (Vector2 from, Vector2 to) DrawHideVolume()
        {
            BoardToolManager.Instance.SwitchToTool<GMCreateHideVolumeBoardTool>();
            Vector2 from = new Vector2(Screen.width / 2f - 100f, Screen.height / 2f - 50f);
            Vector2 to = new Vector2(Screen.width / 2f + 100f, Screen.height / 2f + 50f);
            Game.MoveMouseTo(from);
            Game.LeftButton(true);
            Game.MoveMouseTo(to);
            Game.Frames(15);
            Game.LeftButton(false);
            Game.MoveMouseTo(to + new Vector2(0f, 60f));
            Game.LeftButton(true);
            Game.LeftButton(false);
            return (from, to);
        }

        [Fact]
        public void AHideVolumeIsDrawnAndAdded() { using var world = new GameWorld(); world.Run(typeof(BoardSceneTests), nameof(AddHideVolume)); }

        static void AddHideVolume()
        {
            Game.JoinNewCampaign("Hide Volumes");
            (Vector2 from, Vector2 to) = DrawHideVolume();
            Game.Until(() => BoardToolManager.CurrentTool is GMEditHideVolumeBoardTool, "the volume is made and handed to its editor");

            // The board holds it and the manager shows it, from the first point to the second.
            Game.Until(() => Object.FindObjectsOfType(typeof(HideVolumeItem)).Length == 1, "the hide volume is shown");
            var item = Object.FindObjectOfType<HideVolumeItem>();
            Bounds bounds = item.HideVolume.Bounds;
            Vector3 a = Board(from), b = Board(to);
            Assert.True(bounds.size.y > 0.1f, $"bounds {bounds}");
            foreach (Vector3 corner in new[] { a, b })
                for (int axis = 0; axis < 3; axis += 2)
                    Assert.True(Mathf.Abs(corner[axis] - bounds.min[axis]) < 0.25f || Mathf.Abs(corner[axis] - bounds.max[axis]) < 0.25f, $"{corner} on {bounds}");
            // Its box takes the GM's clicks (from the next frame, its body's first): a ray through its middle meets it, and
            // gives the item.
            Game.Frames(2);
            Ray ray = new Ray(bounds.center + Vector3.up * 20f, Vector3.down);
            Assert.True(BouncePhysics.Raycast(ray, out BouncePhysics.HitInfo hit, 100f, BouncePhysicsLayers.GetQueryFilterByLayerNames("In-game Gui")));
            Assert.True(hit.TryGetTargetAsGameObject(out var target) && target.POI == item);
        }

        [Fact]
        public void ARulerMeasuresBetweenTwoClicks() { using var world = new GameWorld(); world.Run(typeof(BoardSceneTests), nameof(MeasureRuler)); }

        static void MeasureRuler()
        {
            Game.JoinNewCampaign("Rulers");
            // The rulers button: the ruler tool with a new ruler of the current kind (a sphere); a click at one point of
            // the board, a click at another.
            Object.FindObjectOfType<UI_Rulers>().EnableRulers(true);
            Vector2 from = new Vector2(Screen.width / 2f - 100f, Screen.height / 2f);
            Vector2 to = new Vector2(Screen.width / 2f + 150f, Screen.height / 2f + 80f);
            Game.MoveMouseTo(from);
            Vector3 camera = CameraController.Position;
            float first = Time.realtimeSinceStartup;
            Game.LeftButton(true);
            Game.LeftButton(false);
            Game.MoveMouseTo(to);
            Game.LeftButton(true);
            Game.LeftButton(false);
            Assert.True(Time.realtimeSinceStartup - first < UnityEngine.InputSystem.InputSystem.settings.multiTapDelayTime, "the clicks came quickly");
            Game.Frames(2);

            // Its label shows the distance between them in the campaign's distance unit.
            var label = Object.FindObjectsOfType(typeof(UIIngameTextItem)).Cast<UIIngameTextItem>()
                .Select(t => t.GetComponentInChildren<TMP_Text>(true).text).Single(t => !string.IsNullOrEmpty(t));
            var unit = CampaignSessionManager.DistanceUnits[0];
            float expected = Vector3.Distance(Board(from), Board(to)) * unit.NumberPerTile;
            Assert.EndsWith(" " + unit.Name, label);
            Assert.True(Mathf.Abs(float.Parse(label.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture) - expected) < 0.25f * unit.NumberPerTile, $"{label}, {expected}");
            // Two clicks far apart are no double click, which would send the camera to the second.
            Game.Frames(90);
            Assert.Equal(camera, CameraController.Position);
        }

        /// <summary>Where the ray through that screen point meets the board.</summary>
        static Vector3 Board(Vector2 screenPoint)
        {
            Assert.True(CameraController.Raycast.GetRayPoint(CameraController.GetCamera().ScreenPointToRay(screenPoint), out BouncePhysics.HitInfo hit, BouncePhysicsLayers.QueryAll));
            return hit.point;
        }

        [Fact]
        public void AnEmptyBoardNameIsNotTakenAProperOneIs() { using var world = new GameWorld(); world.Run(typeof(BoardSceneTests), nameof(RenameBoard)); }

        static void RenameBoard()
        {
            Game.JoinNewCampaign("Board Names");
            string name = BoardSessionManager.CurrentBoardInfo.BoardName;

            // The board name's rename button asks for the name; an empty one keeps the dialog open and the name.
            BoardName.Instance.RenameBoard();
            var dialog = Object.FindObjectOfType<SystemMessageTextField>();
            Assert.Equal(name, SceneBuild.Field<TMP_InputField>(dialog, "_input").text);
            SceneBuild.Field<TMP_InputField>(dialog, "_input").text = "";
            dialog.PressAcceptBtn();
            Game.Frames(30);
            Assert.True(dialog.isActiveAndEnabled);
            Assert.Equal(name, BoardSessionManager.CurrentBoardInfo.BoardName);

            // A name long enough is taken: the board is renamed on the server and its name shown.
            SceneBuild.Field<TMP_InputField>(dialog, "_input").text = "Crypt";
            dialog.PressAcceptBtn();
            Game.Until(() => BoardSessionManager.CurrentBoardInfo.BoardName == "Crypt", "the board is renamed");
            Assert.False(dialog.isActiveAndEnabled);
            Assert.Equal("Crypt", SceneBuild.Field<TextMeshProUGUI>(BoardName.Instance, "_nameText").text);
        }
    }
}
