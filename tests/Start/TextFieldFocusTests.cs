using System.Linq;
using Bounce.Unmanaged;
using DataModel;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using Xunit;
using static Start.SceneBuild;
using Object = UnityEngine.Object;

namespace Tests.Start
{
    /// <summary>
    /// The board's keys after a dialog with a text field: the field, focused as the dialog opens, lets go of its focus
    /// when the dialog closes, so keys reach the board again.
    /// </summary>
    public class TextFieldFocusTests
    {
        [Fact]
        public void EscapeOpensTheExitMenuAfterACreatureIsRenamedThroughItsMenu() { using var world = new GameWorld(); world.Run(typeof(TextFieldFocusTests), nameof(EscapeAfterRename)); }

        static void EscapeAfterRename()
        {
            Game.JoinNewCampaign("Rename Then Escape");
            NGuid goblin = AssetDb.GetGroupsByKind(AssetDb.DbEntry.EntryKind.Creature).SelectMany(g => g.Entries).Single(e => e.Name == "Goblin").Id;
            CreatureManager.CreateAndAddNewCreature(new CreatureDataV2(goblin), new float3(2, 0, 2), Quaternion.identity);
            Game.Until(() => CreaturePresenter.AllCreatureAssets.Count == 1, "the goblin is on the board");
            CreatureBoardAsset asset = CreaturePresenter.AllCreatureAssets[0];

            BoardToolManager.Instance.GetTool<CreatureMenuBoardTool>().SetCreature(asset.Creature, 0.5f);
            BoardToolManager.Instance.SwitchToTool<CreatureMenuBoardTool>();
            Click("GM Tools");
            Click("Rename");
            var dialog = Object.FindObjectOfType<SystemMessageTextField>();
            Field<TMP_InputField>(dialog, "_input").text = "Grok";
            dialog.PressAcceptBtn();
            Game.Until(() => asset.Creature.Name == "Grok" && BoardToolManager.CurrentTool is DefaultBoardTool, "the goblin is renamed, the menu closed");

            // A frame later (the player sees the dialog gone), Escape opens the exit menu.
            Game.Frames(1);
            var menu = Object.FindObjectOfType<GUIExitMenu>();
            Assert.False(menu.GetComponent<Canvas>().enabled);
            Game.Press("escape");
            Game.Until(() => menu.GetComponent<Canvas>().enabled, "the exit menu is open");
        }

        /// <summary>What the open menu does when its item of that title is clicked, once the item shows.</summary>
        static void Click(string title)
        {
            MapMenuItem item = null;
            Game.Until(() => (item = Object.FindObjectsOfType(typeof(MapMenuItem)).Cast<MapMenuItem>()
                .FirstOrDefault(i => Field<TMP_Text>(i, "_textMesh").text == title)) != null, "the menu shows " + title);
            item.LeftClick();
            Game.Frames(2);
        }
    }
}
