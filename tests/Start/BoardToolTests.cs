using System.Collections.Generic;
using System.Linq;
using Bounce.Unmanaged;
using DataModel;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Start.SceneBuild;

namespace Tests.Start
{
    /// <summary>
    /// The board tools' jobs from a joined board, through the start's _BoardToolManager, creature and dice prefabs, with
    /// the shipped content pack's tile and creature; the player points with the mouse, taps, holds and uses keys.
    /// </summary>
    public class BoardToolTests
    {
        [Fact]
        public void ATilePlacedByATapIsUndoneWithCtrlZ() { using var world = new GameWorld(); world.Run(typeof(BoardToolTests), nameof(Tile)); }

        static void Tile()
        {
            Game.JoinNewCampaign("Tiles");
            (NGuid tile, Vector2 centre) = TilePlacedByATap();
            Assert.True(Flat(Placed(tile)[0], Board(centre)) < 2f, "the tile lies where the mouse points");

            Game.Key("leftCtrl", true);
            Game.Press("z");
            Game.Key("leftCtrl", false);
            Game.Until(() => Placed(tile).Count == 0, "the undo took the tile off");
        }

        /// <summary>The first tile of the content picked (what the asset library's tile slot does when it is clicked), the
        /// mouse at the middle of the screen.</summary>
        internal static (NGuid tile, Vector2 centre) TileInHand()
        {
            NGuid tile = First(AssetDb.DbEntry.EntryKind.Tile);
            Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Game.MoveMouseTo(centre);
            TileBuilderBoardTool.SetupTileForPlacement(tile, float3.zero, 0, default, true, false, true);
            Game.Until(() => BoardToolManager.CurrentTool is TileBuilderBoardTool, "the tile is in hand");
            Game.Frames(10);
            return (tile, centre);
        }

        /// <summary>The tile in hand (TileInHand) placed with a tap of the left button.</summary>
        internal static (NGuid tile, Vector2 centre) TilePlacedByATap()
        {
            (NGuid tile, Vector2 centre) = TileInHand();
            Game.LeftButton(true);
            Game.LeftButton(false);
            Game.Until(() => Placed(tile).Count == 1, "the tile is on the board");
            return (tile, centre);
        }

        [Fact]
        public void DeleteWithTheSelectionToolTakenAgainAfterACancelledBoxLeavesTheTiles() { using var world = new GameWorld(); world.Run(typeof(BoardToolTests), nameof(CancelledSelection)); }

        static void CancelledSelection()
        {
            Game.JoinNewCampaign("Selection");
            (NGuid tile, Vector2 centre) = TilePlacedByATap();

            // A box drawn over the tile with the selection tool (dragged across it, raised, clicked), then right-clicked
            // away, which puts the tool away; the tool is taken again and the delete key pressed with no box drawn.
            BoardToolManager.Instance.SwitchToTool<TilesSelectionBoardTool>();
            Game.Until(() => SelectionState() == "Idle", "the selection tool is in hand");
            Game.MoveMouseTo(centre + new Vector2(-80, -80));
            Game.LeftButton(true);
            Game.MoveMouseTo(centre + new Vector2(80, 80));
            Game.Frames(20);
            Game.LeftButton(false);
            Game.MoveMouseTo(centre + new Vector2(80, 160));
            Game.LeftButton(true);
            Game.LeftButton(false);
            Game.Until(() => SelectionState() == "Selected", "the box is selected");
            Game.RightClickAt(MouseManager.Position);
            Game.Until(() => BoardToolManager.CurrentTool is DefaultBuildingTool, "the selection tool is put away");
            BoardToolManager.Instance.SwitchToTool<TilesSelectionBoardTool>();
            Game.Until(() => SelectionState() == "Idle", "the selection tool is in hand again");

            Game.Press("delete");
            Game.Frames(30);
            Assert.Single(Placed(tile));
        }

        static string SelectionState() => BoardToolManager.CurrentTool is TilesSelectionBoardTool tool
            ? Field<object>(tool, "_states").GetType().GetProperty("CurrentState").GetValue(Field<object>(tool, "_states")).ToString() : null;

        [Fact]
        public void ACreatureSpawnedIsMovedAndItsNameShown() { using var world = new GameWorld(); world.Run(typeof(BoardToolTests), nameof(Creature)); }

        static void Creature()
        {
            Game.JoinNewCampaign("Creatures");
            NGuid goblin = First(AssetDb.DbEntry.EntryKind.Creature);
            Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Game.MoveMouseTo(centre);
            // What the asset library's creature slot does when it is clicked.
            CreatureSpawnerBoardTool.SwitchCreatureTool(new CreatureDataV2(goblin));
            Game.Until(() => BoardToolManager.CurrentTool is CreatureSpawnerBoardTool, "the creature is in hand");
            Game.Frames(10);
            Game.LeftButton(true);
            Game.LeftButton(false);
            Game.Until(() => CreaturePresenter.AllCreatureAssets.Count == 1, "the creature is on the board");
            CreatureBoardAsset creature = CreaturePresenter.AllCreatureAssets[0];
            float3 placed = creature.Creature.LastPlacedPosition;
            Assert.True(Flat(placed, Board(centre)) < 1f, "the creature stands where the mouse points");
            Game.Press("escape");
            Game.Until(() => BoardToolManager.CurrentTool is DefaultBoardTool, "the spawner is put away");

            // The click on a creature selects it; the stand-in's pixel picking reports no creature under the mouse.
            LocalClient.SelectedCreatureId = creature.CreatureId;
            Game.Press("upArrow");
            Game.Until(() => !creature.Creature.LastPlacedPosition.Equals(placed) && BoardToolManager.CurrentTool is DefaultBoardTool, "the creature has moved");
            // One cell ahead of the camera (it looks along +z), on the creature grid.
            float3 moved = creature.Creature.LastPlacedPosition;
            Assert.Equal(math.round(placed.x - 0.5f) + 0.5f, moved.x, 3);
            Assert.Equal(math.round(placed.z - 0.5f) + 1.5f, moved.z, 3);

            // Its name shows over it while the overview key is held.
            Game.Key("tab", true);
            Game.Until(() => Shown<NameAndLinkFactoryItemBehaviour>().Any(n => n.GetComponentInChildren<TMPro.TMP_Text>().text == creature.Creature.Name), "the name is shown");
            Assert.Equal(AssetDb.GetIndexData(goblin).Name, creature.Creature.Name);
            Game.Key("tab", false);
            Game.Until(() => Shown<NameAndLinkFactoryItemBehaviour>().Length == 0, "the name is hidden again");
        }

        [Fact]
        public void DiceHeldWithTheDiceToolGatherAndThrownGiveTheirResult() { using var world = new GameWorld(); world.Run(typeof(BoardToolTests), nameof(Dice)); }

        static void Dice()
        {
            Game.JoinNewCampaign("Dice Tool");
            var d6 = Shown<UIAddDiceButton>().Single(b => Field<string>(b, "_resourceName") == "numbered1D6");
            var roll = GameObject.Find("GUI/DiceTray/Roll").GetComponent<EventTrigger>();
            for (int i = 0; i < 3; i++)
            {
                Game.LeftButton(true);
                d6.GetComponent<EventTrigger>().OnPointerDown(new PointerEventData(EventSystem.current));
                Game.LeftButton(false);
            }
            Game.LeftButton(true);
            roll.OnPointerDown(new PointerEventData(EventSystem.current));
            Game.LeftButton(false);
            roll.OnPointerClick(new PointerEventData(EventSystem.current));
            Game.Until(() => BoardToolManager.CurrentTool is DiceBoardTool && Shown<Die>().Length == 3, "the dice are out");

            // Held, the dice gather 3 units short of the board point under the mouse, along the mouse ray.
            Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Game.MoveMouseTo(centre);
            Ray ray = CameraController.GetCameraRay();
            float3 gather = ray.GetPoint(math.distance(ray.origin, Board(centre)) - 3f);
            Game.LeftButton(true);
            Game.Until(() => Shown<Die>().All(d => math.distance(d.transform.position, gather) < 0.6f), "the dice gather under the mouse");
            Game.LeftButton(false);
            Game.Until(() => BoardToolManager.CurrentTool is DefaultBoardTool, "the dice are thrown");

            // Three dice of one kind make a row of results, each a face of a D6, and their total:
            // "a + b + c = total" (the blanks padding the row show nothing).
            var result = GUIManager.DiceRollResult;
            Game.Until(() => result.gameObject.activeSelf, "the result shows", 1200);
            var scores = result.GetComponentsInChildren<UIDiceScoreItem>().Where(s => s.transform.parent != null && s.transform.parent.gameObject == Field<GameObject>(result, "_multipleDice")).ToArray();
            Assert.Equal(3, scores.Length);
            string[] shown = Field<GameObject>(result, "_multipleDice").GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).Where(t => t != "").ToArray();
            Assert.Equal(new[] { "+", "+", "=" }, new[] { shown[1], shown[3], shown[5] });
            Assert.Equal((int.Parse(shown[0]) + int.Parse(shown[2]) + int.Parse(shown[4])).ToString(), shown[6]);
            Assert.All(scores, s => Assert.InRange(int.Parse(Field<TMPro.TMP_Text>(s, "_text").text), 1, 6));
            // Read from dice at rest on the mat (its top at 0; a 0.4 die's centre from 0.2 up, on an edge or corner
            // at most 0.35), each result the face up.
            var dice = Shown<Die>();
            Assert.All(dice, d => Assert.False(d.IsRolling, "the die has stopped rolling"));
            Assert.All(dice, d => Assert.InRange(d.transform.position.y, 0.19f, 0.36f));
            Assert.Equal(dice.Select(d => d.HighlitIcon._value).OrderBy(v => v), scores.Select(s => int.Parse(Field<TMPro.TMP_Text>(s, "_text").text)).OrderBy(v => v));
        }

        /// <summary>The first entry of that kind in the asset library.</summary>
        internal static NGuid First(AssetDb.DbEntry.EntryKind kind) =>
            AssetDb.GetAllGroups().Single(k => k.Item1 == kind).Item2.SelectMany(g => g.Entries).First().Id;

        /// <summary>Where the ray through that screen point meets the board (the board mat, tiles, props).</summary>
        internal static float3 Board(Vector2 screenPoint)
        {
            Assert.True(BouncePhysics.Raycast(CameraController.GetCamera().ScreenPointToRay(screenPoint), out BouncePhysics.HitInfo hit, 1000f,
                BouncePhysicsLayers.GetQueryFilterByLayerNames("Tile", "Board Mat", "Props")), "the mouse points at the board");
            return hit.point;
        }

        /// <summary>The world origins of the placed, active assets of that id, in the zones about the origin.</summary>
        internal static List<float3> Placed(NGuid assetId)
        {
            var result = new List<float3>();
            var sets = new List<IAssetSet>();
            for (short x = -2; x <= 2; x++)
            for (short y = -1; y <= 1; y++)
            for (short z = -2; z <= 2; z++)
            {
                if (!BoardSessionManager.Board.TryGetZone(x, y, z, out var zone)) continue;
                sets.Clear();
                zone.ProvideActiveAssetSets(sets);
                foreach (var data in sets.OfType<ClientZoneData>())
                {
                    var assets = data.Placeables.ActiveAsArray();
                    int index = 0;
                    foreach (var layout in data.ActiveLayouts)
                        for (int i = 0; i < layout.AssetCount; i++, index++)
                            if (layout.AssetId == assetId && !layout.IsDisabled && !assets[index].DisabledBy.IsSet)
                                result.Add(assets[index].WorldOrigin);
                }
            }
            return result;
        }

        /// <summary>The distance across the board (up left out).</summary>
        static float Flat(float3 a, float3 b) => Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));

        /// <summary>The active components of the type in the loaded scenes.</summary>
        internal static T[] Shown<T>() where T : Component => UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
    }
}
