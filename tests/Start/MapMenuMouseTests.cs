using System.Linq;
using Bounce.Unmanaged;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static Start.SceneBuild;
using Object = UnityEngine.Object;

namespace Tests.Start
{
    /// <summary>
    /// A map menu used with the mouse, as a player uses it: the mouse moved onto an item where it is drawn and the left
    /// button pressed there (the menu's own hover and click, not the item's LeftClick).
    /// </summary>
    public class MapMenuMouseTests
    {
        [Fact]
        public void ACreatureWavesThroughItsMenuItemsPressedWithTheMouse() { using var world = new GameWorld(); world.Run(typeof(MapMenuMouseTests), nameof(Creature)); }

        static void Creature()
        {
            Game.JoinNewCampaign("Menu Mouse");
            NGuid goblin = AssetDb.GetGroupsByKind(AssetDb.DbEntry.EntryKind.Creature).SelectMany(g => g.Entries).Single(e => e.Name == "Goblin").Id;
            CreatureManager.CreateAndAddNewCreature(new CreatureDataV2(goblin), new float3(2, 0, -2), Quaternion.identity);
            Game.Until(() => CreaturePresenter.AllCreatureAssets.Count == 1, "the goblin is on the board");
            CreatureBoardAsset asset = CreaturePresenter.AllCreatureAssets[0];

            // What DefaultBoardTool does after its pick of the creature on a right click. (The goblin stands low on the
            // screen so that the emotes, opened upward from the menu, are on it.)
            BoardToolManager.Instance.GetTool<CreatureMenuBoardTool>().SetCreature(asset.Creature, 0.5f);
            BoardToolManager.Instance.SwitchToTool<CreatureMenuBoardTool>();
            PressOn("Emotes");
            PressOn("Wave");
            Game.Until(() => asset.Creature.GetComponentsInChildren<ActionTimeline>().Any(t => t.DisplayName == "Wave"), "the goblin waves");
        }

        /// <summary>The mouse moved to where the item of that title is drawn (the UI canvas is in screen points), once it
        /// has come out, and the left button pressed and let go there.</summary>
        static void PressOn(string title)
        {
            MapMenuItem item = null;
            Game.Until(() => (item = Object.FindObjectsOfType(typeof(MapMenuItem)).Cast<MapMenuItem>()
                .FirstOrDefault(i => Field<TMP_Text>(i, "_textMesh").text == title)) != null, "the menu shows " + title);
            Game.Frames(60);
            Game.MoveMouseTo(item.transform.position);
            Game.LeftButton(true);
            Game.LeftButton(false);
            Game.Frames(2);
        }
    }
}
