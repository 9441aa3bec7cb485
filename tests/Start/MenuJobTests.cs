using System.Linq;
using Bounce.Unmanaged;
using DataModel;
using Start;
using TaleSpire.GameMaster.Blocks;
using TMPro;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.UI;
using Xunit;
using static Start.SceneBuild;
using Object = UnityEngine.Object;

namespace Tests.Start
{
    /// <summary>
    /// The radial menus and the GM overlay on a joined board: a menu opened as a right click on a picked object opens it
    /// (the tool switch DefaultBoardTool makes after its pick; nothing draws the pick's id pass), or by a right click
    /// where the code finds its object by a ray (hide volumes, GM blocks); its items used through their buttons, or with
    /// the mouse moved onto them and pressed (the menu's own hover and click).
    /// </summary>
    public class MenuJobTests
    {
        [Fact]
        public void ACreatureIsRenamedPlaysAnEmotePressedWithTheMouseAndHasItsHpSetThroughItsMenu() { using var world = new GameWorld(); world.Run(typeof(MenuJobTests), nameof(Creature)); }

        static void Creature()
        {
            // A first start: the game sizes its window from its default settings, written anew.
            System.IO.File.Delete(GameSettings.SettingFilePath);
            Game.JoinNewCampaign("Creature Menu");
            NGuid goblin = AssetDb.GetGroupsByKind(AssetDb.DbEntry.EntryKind.Creature).SelectMany(g => g.Entries).Single(e => e.Name == "Goblin").Id;
            // The goblin stands high in the view: the emotes, opened upward from its menu, come out near the top of the screen.
            CreatureManager.CreateAndAddNewCreature(new CreatureDataV2(goblin), new float3(2, 0, 5), Quaternion.identity);
            Game.Until(() => CreaturePresenter.AllCreatureAssets.Count == 1, "the goblin is on the board");
            CreatureBoardAsset asset = CreaturePresenter.AllCreatureAssets[0];

            BoardToolManager.Instance.GetTool<CreatureMenuBoardTool>().SetCreature(asset.Creature, 0.5f);
            BoardToolManager.Instance.SwitchToTool<CreatureMenuBoardTool>();
            PressOn("Emotes");
            PressOn("Wave");
            Game.Until(() => asset.Creature.GetComponentsInChildren<ActionTimeline>().Any(t => t.DisplayName == "Wave"), "the goblin waves");

            // The HP item's current value typed into its field, editing ended (the field let go).
            var hp = Field<TMP_InputField>(Field<UINumberInput>((MapMenuStatItem)Shown("HP"), "current"), "input");
            hp.ActivateInputField();
            hp.text = "7";
            hp.DeactivateInputField();
            Game.Until(() => CreatureManager.TryGetCreatureData(asset.Creature.CreatureId, out var data) && data.StatByIndex(-1).Value == 7f, "the goblin's HP is 7");

            Click("GM Tools");
            Click("Rename");
            Player.SubmitTyped("Grok");
            Game.Until(() => asset.Creature.Name == "Grok" && BoardToolManager.CurrentTool is DefaultBoardTool, "the goblin is renamed, the menu closed");

            // The dialog's field let go of its focus as it closed: a frame later, Escape reaches the board's keys and
            // opens the exit menu.
            Game.Frames(1);
            var menu = Object.FindObjectOfType<GUIExitMenu>();
            Assert.False(menu.GetComponent<Canvas>().enabled);
            Game.Press("escape");
            Game.Until(() => menu.GetComponent<Canvas>().enabled, "the exit menu is open");
        }

        [Fact]
        public void TheShippedDoorIsOpenedAndClosedThroughItsMenu() { using var world = new GameWorld(); world.Run(typeof(MenuJobTests), nameof(Door)); }

        static void Door()
        {
            Game.JoinNewCampaign("Door Menu");
            NGuid door = AssetDb.GetGroupsByKind(AssetDb.DbEntry.EntryKind.Prop).SelectMany(g => g.Entries).Single(e => e.Name == "Wooden Door").Id;
            // What the prop tool does when it puts the door down.
            BoardBuilder.AddAsset(Bounce.TaleSpire.AssetManagement.PlaceableKind.Prop, door, new float3(2.5f, 0f, 2.5f), 0f);
            Game.Until(() => DoorState(door) == 0, "the door is on the board, closed");

            OpenDoorMenu(door);
            Click("Open");
            Game.Until(() => DoorState(door) == 1, "the door is open");
            Game.Until(() => BoardToolManager.CurrentTool is DefaultBoardTool, "the menu closed");

            OpenDoorMenu(door);
            Click("Close");
            Game.Until(() => DoorState(door) == 0, "the door is closed again");
        }

        static void OpenDoorMenu(NGuid door)
        {
            PlaceableRef placeable = Placed(door);
            BoardToolManager.Instance.GetTool<InteractivePlaceableMenuBoardTool>().SetSelection(placeable, placeable.Data.WorldOrigin);
            BoardToolManager.Instance.SwitchToTool<InteractivePlaceableMenuBoardTool>();
        }

        /// <summary>The placed, active asset of that id in the zone at the origin (as the pick gives it).</summary>
        static unsafe PlaceableRef Placed(NGuid assetId)
        {
            var sets = new System.Collections.Generic.List<IAssetSet>();
            if (!BoardSessionManager.Board.TryGetZone(0, 0, 0, out var zone)) return default;
            zone.ProvideActiveAssetSets(sets);
            foreach (var data in sets.OfType<ClientZoneData>())
            {
                var assets = data.Placeables.FullAsArray();
                int index = 0;
                foreach (var layout in data.ActiveLayouts)
                    for (int i = 0; i < layout.AssetCount; i++, index++)
                        if (layout.AssetId == assetId && !layout.IsDisabled)
                            return new PlaceableRef((Placeable*)Unity.Collections.LowLevel.Unsafe.NativeArrayUnsafeUtility.GetUnsafePtr(assets) + index);
            }
            return default;
        }

        /// <summary>The state of the door's script (0 closed, 1 opened); -1 while no door is there.</summary>
        static int DoorState(NGuid door)
        {
            PlaceableRef placeable = Placed(door);
            if (!placeable.IsCreated || !placeable.HasScriptId) return -1;
            BoardSessionManager.Board.TryGetZone(0, 0, 0, out var zone);
            zone.StateMachineManager.GetInternalState(out var states, out _, out _);
            return states[placeable.Data.ScriptIndex].ExecutionState.ExecutionStateCode;
        }

        [Fact]
        public void AHideVolumesVisibilityIsToggledAndTheVolumeDeletedThroughItsMenu() { using var world = new GameWorld(); world.Run(typeof(MenuJobTests), nameof(HideVolume)); }

        static void HideVolume()
        {
            Game.JoinNewCampaign("Hide Volume Menu");
            BoardSceneTests.DrawHideVolume();
            Game.Until(() => Object.FindObjectsOfType(typeof(HideVolumeItem)).Length == 1, "the hide volume is made");
            var item = Object.FindObjectOfType<HideVolumeItem>();
            NGuid id = item.HideVolume.Id;
            byte state = item.HideVolume.State;
            Game.Frames(2);

            // A right click on it, in its editor, opens its menu.
            Game.RightClickAt(CameraController.GetCamera().WorldToScreenPoint(item.HideVolume.Bounds.center));
            Game.Until(() => BoardToolManager.CurrentTool is GMHideVolumeMenuBoardTool, "its menu is open");
            Click("Toggle Visibility");
            Game.Until(() => BoardVolumes().Single(v => v.Id == id).State != state, "the board's volume is toggled");

            Click("Delete");
            Game.Until(() => !BoardVolumes().Any(v => v.Id == id) && Object.FindObjectsOfType(typeof(HideVolumeItem)).Length == 0, "the volume is deleted");
        }

        static global::DataModel.HideVolume[] BoardVolumes() =>
            Field<NativeList<global::DataModel.HideVolume>>(BoardSessionManager.Board, "_hideVolumes").AsArray().ToArray();

        [Fact]
        public void TabShowsTheGmOverlayWhereAMarkerPlacedFromTheToolsBarShowsItsBlockAndTheNameItIsGivenOverTheBoard() { using var world = new GameWorld(); world.Run(typeof(MenuJobTests), nameof(GmOverlay)); }

        static void GmOverlay()
        {
            Game.JoinNewCampaign("GM Overlay");
            var tools = Object.FindObjectOfType<UI_GMOverlayTools>();
            Assert.False(tools.enabled);
            Game.Press("tab");
            Game.Until(() => GmOverlayManager.IsEnabled && tools.enabled, "the overlay and its tools bar show");
            var effect = Object.FindObjectOfType<GmOverlayManager>().GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().profile.GetSetting<GMOverlayEffect>();
            Game.Until(() => effect.blend.value >= 1f, "the overlay fades in");

            // The bar's marker button; a tap on the board places the marker.
            tools.GetComponentsInChildren<Button>().Single(b => b.name == "MarkerBlock").onClick.Invoke();
            Game.Until(() => BoardToolManager.CurrentTool is MarkerGMBlockPlacerBoardTool, "the marker placer is picked");
            Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Game.MoveMouseTo(centre);
            Game.LeftButton(true);
            Game.LeftButton(false);
            GMDataBlockBase block = null;
            Game.Until(() => (block = Field<Transform>(GmBlockManager.Instance, "_root").GetComponentsInChildren<GMDataBlockBase>().FirstOrDefault()) != null
                             && Field<Transform[]>(block, "_blocks")[2].gameObject.activeSelf, "the marker's block shows");

            // The block's menu, by a right click on it: a marker not yet a bookmark, given a name it becomes one, whose
            // name shows over the board where the camera sees it; then delete.
            Game.Frames(2);
            Vector2 onBlock = CameraController.GetCamera().WorldToScreenPoint(block.transform.position + Vector3.up * 0.9f);
            Game.RightClickAt(onBlock);
            Game.Until(() => BoardToolManager.CurrentTool is GMBlockInteractMenuBoardTool, "its menu is open");
            Click("Convert to bookmark");
            Player.SubmitTyped("Harbour");
            Game.Until(() => Object.FindObjectsOfType(typeof(UIIngameTextItem)).Cast<UIIngameTextItem>()
                .Any(t => t.gameObject.activeInHierarchy && Field<TextMeshProUGUI>(t, "text").text == "Harbour"), "the bookmark's name shows over the board");
            // A second on (a right click within the multi-tap delay of the last would be a double tap), its menu again.
            Game.Frames(60);
            Game.RightClickAt(onBlock);
            Game.Until(() => BoardToolManager.CurrentTool is GMBlockInteractMenuBoardTool, "its menu is open again");
            Click("Delete");
            Game.Until(() => MarkerManager.MarkerList.Length == 0 && !block.gameObject.activeSelf, "the marker is deleted");
        }

        [Fact]
        public void AGmBlocksAtmosphereAndCinematicPiecesClickedWithTheOverlayOnOpenTheirOwnMenus() { using var world = new GameWorld(); world.Run(typeof(MenuJobTests), nameof(GmBlockPieces)); }

        static void GmBlockPieces()
        {
            Game.JoinNewCampaign("GM Block Pieces");
            var tools = Object.FindObjectOfType<UI_GMOverlayTools>();
            Game.Press("tab");
            Game.Until(() => GmOverlayManager.IsEnabled && tools.enabled, "the overlay and its tools bar show");

            // An atmosphere block placed at the centre takes the board's atmosphere, and the edit the placer starts is
            // cancelled on the atmosphere panel; the board's time of day is then set by the panel's knob (a quarter of
            // the day) and sent to the board.
            Vector2 centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            GMDataBlockBase block = PlaceBlock(tools, "AtmosphereBlock", centre);
            Transform[] pieces = Field<Transform[]>(block, "_blocks");
            float own = block.AtmosphereBlock.Data.timeOfDay;
            var panel = Object.FindObjectOfType<UIAtmosphereSettings>();
            panel.GetComponentsInChildren<Button>().Single(b => b.name == "CancelEdits").onClick.Invoke();
            var knob = Field<UI_DailKnob>(panel, "_daytimeKnob");
            Player.PressKnob(knob, -100);
            Game.Until(() => Mathf.Abs(Player.BoardAtmosphere().timeOfDay - 0.25f) < 0.001f && Mathf.Abs(own - 0.25f) > 0.01f, "the board's atmosphere has the knob's time");

            // A cinematic block placed there too joins the block, under the atmosphere, and opens its cutscenes, closed again.
            PlaceBlock(tools, "CinematicBlock", centre);
            Game.Until(() => pieces[0].gameObject.activeSelf && CutsceneManager.GmBlock == block.CinematicBlock, "the cinematic's piece shows and its cutscenes are open");
            Object.FindObjectOfType<UI_Cutscene>().Close();
            Assert.Null(CutsceneManager.GmBlock);

            // The atmosphere's piece right-clicked: its menu's Apply sets the board's atmosphere to the block's.
            RightClickOn(pieces[1]);
            Click("Apply");
            Game.Until(() => Mathf.Abs(Player.BoardAtmosphere().timeOfDay - own) < 0.001f, "the board's atmosphere is the block's");
            CloseMenu();

            // Its menu's Edit opens the panel on the block's atmosphere: the knob turned to three quarters of the day (to
            // its right) and the panel's Apply Edits keep it in the block; the atmosphere from before the edit is back, and
            // the board's (the one the other players get) is still that one: the edit is the GM's preview, never sent.
            RightClickOn(pieces[1]);
            Click("Edit");
            var apply = panel.GetComponentsInChildren<Button>().Single(b => b.name == "ApplyEdits");
            Game.Until(() => apply.gameObject.activeInHierarchy, "the panel shows its edit's buttons");
            CloseMenu();
            Player.PressKnob(knob, 100);
            apply.onClick.Invoke();
            Game.Until(() => Mathf.Abs(block.AtmosphereBlock.Data.timeOfDay - 0.75f) < 0.001f && !apply.gameObject.activeInHierarchy, "the block keeps the edit");
            Assert.Equal(own, AtmosphereManager.GetCurrentReferenceData().TimeOfDay, 3);
            Game.Frames(60);
            Assert.Equal(own, Player.BoardAtmosphere().timeOfDay, 3);

            // The cinematic's piece right-clicked: its menu's Open opens the block's cutscenes.
            RightClickOn(pieces[0]);
            Click("Open");
            Game.Until(() => CutsceneManager.GmBlock == block.CinematicBlock, "the block's cutscenes are open");
            Object.FindObjectOfType<UI_Cutscene>().Close();
            CloseMenu();

            // The atmosphere's piece right-clicked again: its menu's Delete removes the atmosphere and its piece, the cinematic stays.
            RightClickOn(pieces[1]);
            Click("Delete");
            Game.Until(() => block.AtmosphereBlock == null && !pieces[1].gameObject.activeSelf, "the atmosphere and its piece are gone");
            Assert.True(pieces[0].gameObject.activeSelf && block.CinematicBlock != null);
        }

        // ---- helpers

        /// <summary>The tools bar's button of that block picked and the left button tapped on the board at the point (a
        /// second after the last press, so it is no second tap of it): the block there.</summary>
        static GMDataBlockBase PlaceBlock(UI_GMOverlayTools tools, string button, Vector2 point)
        {
            Game.Frames(60);
            tools.GetComponentsInChildren<Button>().Single(b => b.name == button).onClick.Invoke();
            Game.Until(() => BoardToolManager.CurrentTool is GMBlockPlacerBoardTool, "the block placer is picked");
            Game.MoveMouseTo(point);
            Game.LeftButton(true);
            Game.LeftButton(false);
            GMDataBlockBase block = null;
            Game.Until(() => !(BoardToolManager.CurrentTool is GMBlockPlacerBoardTool)
                             && (block = Field<Transform>(GmBlockManager.Instance, "_root").GetComponentsInChildren<GMDataBlockBase>().FirstOrDefault()) != null, "the block is placed");
            return block;
        }

        /// <summary>The mouse moved onto the shown piece, once it stands still on the screen (risen into place, the
        /// camera come to rest), and the right button pressed and let go there, a second after the last press; its menu
        /// opens.</summary>
        static void RightClickOn(Transform piece)
        {
            Game.Frames(60);
            Vector2 at = default, last = default;
            Game.Until(() => { last = at; at = Player.OnScreen(piece); return Vector2.Distance(at, last) < 0.01f; },
                "the piece stands still on the screen");
            Game.RightClickAt(at);
            Game.Until(() => BoardToolManager.CurrentTool is GMBlockInteractMenuBoardTool, "its menu is open");
        }

        /// <summary>The open menu closed by a right click, a second after the last press.</summary>
        static void CloseMenu()
        {
            Game.Frames(60);
            Game.RightClickAt(MouseManager.Position);
            Game.Until(() => BoardToolManager.CurrentTool is DefaultBoardTool, "the menu is closed");
        }

        /// <summary>The item of that title in the open menu, once it shows.</summary>
        static MapMenuItem Shown(string title)
        {
            MapMenuItem item = null;
            Game.Until(() => (item = Object.FindObjectsOfType(typeof(MapMenuItem)).Cast<MapMenuItem>()
                .FirstOrDefault(i => Field<TMP_Text>(i, "_textMesh").text == title)) != null,
                "the menu shows " + title + " (it shows: " + string.Join(", ", Object.FindObjectsOfType(typeof(MapMenuItem)).Cast<MapMenuItem>().Select(i => Field<TMP_Text>(i, "_textMesh").text)) + ")");
            return item;
        }

        /// <summary>The mouse moved to where the item of that title is drawn (the UI canvas is in screen points), once it
        /// has come out, and the left button pressed and let go there.</summary>
        static void PressOn(string title)
        {
            MapMenuItem item = Shown(title);
            Game.Frames(60);
            Game.MoveMouseTo(item.transform.position);
            Game.LeftButton(true);
            Game.LeftButton(false);
            Game.Frames(2);
        }

        /// <summary>What the menu does when the item under the mouse is clicked.</summary>
        static void Click(string title)
        {
            Shown(title).LeftClick();
            Game.Frames(2);
        }
    }
}
