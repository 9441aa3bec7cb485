using System;
using System.IO;
using System.Linq;
using Bounce.Unmanaged;
using Start;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using static Start.SceneBuild;
using Object = UnityEngine.Object;

namespace Tests.Start
{
    /// <summary>
    /// The UI scene's exit menu, asset folders, chat bubbles and override and loading texts on a joined board, used as
    /// the player uses them: keys, the buttons and list items clicked.
    /// </summary>
    public class GuiPanelTests
    {
        [Fact]
        public void EscapeOpensTheExitMenuWhoseMainMenuButtonLeavesTheBoard() { using var world = new GameWorld(); world.Run(typeof(GuiPanelTests), nameof(ExitMenu)); }

        static void ExitMenu()
        {
            Game.JoinNewCampaign("Exit Menu");
            var menu = Object.FindObjectOfType<GUIExitMenu>();
            Assert.False(menu.GetComponent<Canvas>().enabled);

            // Escape (the default tool's) opens the menu; the release settings message, which has no cancel, stays up.
            Game.Press("escape");
            Game.Until(() => menu.GetComponent<Canvas>().enabled, "the exit menu is open");
            var dialog = Object.FindObjectOfType<SystemMessageNormal>();
            Assert.Equal("INVALID RELEASE SETTINGS", Text(dialog, "_titleLabel"));

            // The menu's button asks first (in the same dialog); its Yes leaves the board for the main menu.
            menu.transform.Find("MainMenu").GetComponent<UnityEngine.UI.Button>().OnPointerClick(new PointerEventData(EventSystem.current));
            Assert.Equal("Back to Main Menu", Text(dialog, "_titleLabel"));
            dialog.PressAcceptBtn();
            Game.Until(() => Object.FindObjectOfType<CampaignPanel>() != null && !SceneManager.GetSceneByName("UI").IsValid(), "back at the main menu");
            Assert.False(BoardSessionManager.InBoard);
        }

        [Fact]
        public void TheAssetBrowserShowsTheFolderClicked() { using var world = new GameWorld(); world.Run(typeof(GuiPanelTests), nameof(Folder)); }

        static void Folder()
        {
            Game.JoinNewCampaign("Asset Folders");
            // The first category opens on its first folder.
            Game.Until(() => Slots().Length == 2, "the first folder's assets are shown");
            Assert.Equal(new[] { "Stone Floor", "Stone Wall" }, Slots());

            // A search shows its own folder; the folder clicked again shows its assets.
            var search = Object.FindObjectOfType<AssetBrowserSearch>();
            TMP_InputField field = Field<TMP_InputField>(search, "_assetSearchField");
            field.ActivateInputField();
            field.text = "wal";
            field.DeactivateInputField();
            Assert.Equal(new[] { "Stone Wall" }, Slots());
            var folder = Shown<UIListItemClickEvents>().Single(f => f.transform.parent.name == "Folders");
            Assert.Equal("Stone", Text(folder, "text"));
            folder.OnPointerClick(new PointerEventData(EventSystem.current));
            Assert.True(folder.Selected);
            Assert.Equal(new[] { "Stone Floor", "Stone Wall" }, Slots());
        }

        [Fact]
        public void TheGmsBoardShowsNoOverrideOrLoadingTextAndAChatBubbleDrawsWithoutError() { using var world = new GameWorld(); world.Run(typeof(GuiPanelTests), nameof(Texts)); }

        static void Texts()
        {
            // The loading message is on screen while the board loads.
            bool loadingShown = false;
            TextWriter error = Console.Error;
            var log = new StringWriter();
            try
            {
                Game.Player.CreateCampaign = "Shown Texts";
                // Joining is watched frame by frame.
                Program.Boot(Game.Server = GameWorld.FreeServer());
                Game.Player.Join = true;
                Game.Until(() =>
                {
                    var text = LoadingText();
                    loadingShown |= text != null && BoardSessionManager.IsLoading && text.gameObject.activeInHierarchy && text.text != "";
                    return BoardSessionManager.InBoard;
                }, "the board's session is Active", 3600);
                Assert.True(loadingShown, "the loading message showed while loading");
                Game.Until(() => !LoadingText().gameObject.activeInHierarchy, "the loading message is gone once loaded");
                var overrideText = Field<TextMeshProUGUI>(GUIManager.Instance, "_OverrideText");
                Assert.False(overrideText.gameObject.activeInHierarchy, "the GM sees no override text");

                LocalClient.SelectedCreatureId = Spawn(new float3(2, 0, 2));
                Console.SetError(log);
                BoardToolManager.Instance.SwitchToTool<ChatInputBoardTool>();
                UIChatInputField input = GUIManager.Instance.ChatInput;
                Game.Until(() => input.IsOpen, "the chat field is open");
                input.Input.text = "Well met";
                Game.Frames(2);
                input.OnSubmitButton();
                Game.Until(() => Shown<TextBubble>().Any(b => Text(b, "_text") == "Well met"), "the bubble says the line");
                Game.Frames(30);
            }
            finally
            {
                Console.SetError(error);
            }
            Assert.DoesNotContain("[Exception]", log.ToString());
        }

        [Fact]
        public void AnIconDraggedToAnotherInventorySlotIsSavedInThatSlotAlone() { using var world = new GameWorld(); world.Run(typeof(GuiPanelTests), nameof(InventoryDrag)); }

        static void InventoryDrag()
        {
            Game.JoinNewCampaign("Inventory");
            var inventory = Object.FindObjectOfType<UI_InventoryPanel>();
            var slots = Field<Transform>(inventory, "_contentParent").GetComponentsInChildren<UI_InventorySlot>();
            NGuid goblin = AssetDb.GetGroupsByKind(AssetDb.DbEntry.EntryKind.Creature).SelectMany(g => g.Entries).Single(e => e.Name == "Goblin").Id;
            var icon = inventory.HireIcon(goblin);
            slots[0].PushContent(icon);

            // Dragged from the first slot and dropped on the second.
            var drag = new PointerEventData(EventSystem.current) { pointerDrag = icon.gameObject };
            icon.OnBeginDrag(drag);
            slots[1].OnDrop(drag);
            icon.OnEndDrag(drag);
            inventory.SaveData();
            var saved = JsonUtility.FromJson<UI_InventoryPanel.InventoryPanelData>(PlayerPrefs.GetString("inventory_" + BackendManager.TSUserID + CampaignSessionManager.Id));
            Assert.Equal(1, Assert.Single(saved.entries).location);
        }

        static TextMeshProUGUI LoadingText() => GUIManager.HasInstance ? Field<TextMeshProUGUI>(GUIManager.Instance, "_loadingMessageText") : null;

        /// <summary>A goblin placed as the creature tool places it, once it is on the board.</summary>
        static CreatureGuid Spawn(float3 position)
        {
            NGuid goblin = AssetDb.GetGroupsByKind(AssetDb.DbEntry.EntryKind.Creature).SelectMany(g => g.Entries).Single(e => e.Name == "Goblin").Id;
            CreatureManager.CreateAndAddNewCreature(new CreatureDataV2(goblin), position, Quaternion.identity);
            CreatureGuid placed = default;
            Game.Until(() => (placed = CreaturePresenter.AllCreatureAssets.Select(a => a.CreatureId).FirstOrDefault()) != default, "the goblin is on the board");
            return placed;
        }

        /// <summary>The names of the assets in the browser's grid, sorted.</summary>
        static string[] Slots() => Shown<UI_AssetBrowserSlotItem>()
            .Select(s => AssetDb.TryGetIndexData(Field<NGuid>(s, "_nGuid"), out var entry) ? entry.Name : "?").OrderBy(n => n).ToArray();

        /// <summary>The active components of the type in the loaded scenes.</summary>
        static T[] Shown<T>() where T : Component => Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        static string Text(Component owner, string field) => Field<TMP_Text>(owner, field).text;
    }
}
