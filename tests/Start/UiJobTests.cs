using System.IO;
using System.Linq;
using Bounce.Unmanaged;
using GameChat.UI;
using GameSequencer;
using GameSequencer.UI;
using Start;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using Xunit;
using static Start.SceneBuild;
using Object = UnityEngine.Object;

namespace Tests.Start
{
    /// <summary>
    /// The in-game GUI's jobs on a joined board (the start's UI scene), done as the player does them: keys, the
    /// handlers the GUI's buttons, knobs and fields call, tool switches.
    /// </summary>
    public class UiJobTests
    {
        [Fact]
        public void AChatLineTypedIsShownInTheChatAndAsTheSpeakersBubble() { using var world = new GameWorld(); world.Run(typeof(UiJobTests), nameof(Chat)); }

        static void Chat()
        {
            Game.JoinNewCampaign("Chat Lines");
            LocalClient.SelectedCreatureId = PlaceGoblin(new float3(2, 0, 2));

            // The chat button opens the field (Enter would also take the release settings message's OK, which quits);
            // the line is typed and sent with the field's send button.
            BoardToolManager.Instance.SwitchToTool<ChatInputBoardTool>();
            UIChatInputField input = GUIManager.Instance.ChatInput;
            Game.Until(() => input.IsOpen, "the chat field is open");
            input.Input.text = "Well met";
            Game.Frames(2);
            input.OnSubmitButton();

            Game.Until(() => Shown<UIChatMessageChat>().Any(m => Text(m, "text") == "Well met"), "the line is in the chat");
            Assert.Equal("Goblin", Text(Shown<UIChatMessageChat>().Single(), "titleText"));
            Game.Until(() => Shown<TextBubble>().Any(b => Text(b, "_text") == "Well met"), "the goblin's bubble says the line");
            Assert.False(input.IsOpen);
        }

        [Fact]
        public void MessagesThatCameWhileTheChatWasHiddenAreAllShownWhenItOpens() { using var world = new GameWorld(); world.Run(typeof(UiJobTests), nameof(HiddenChat)); }

        /// <summary>
        /// A message shown, then 30 (more than the 22 newest a first fill builds): the chat is hidden in the frame of
        /// the first, before it is shown.
        /// </summary>
        static void HiddenChat()
        {
            Game.JoinNewCampaign("Hidden Chat");
            var chat = GUIManager.Instance.Chat;
            chat.AddEventMessage("Note", "first");
            Game.Until(() => Events().Contains("Note: first"), "the first message is in the chat");
            for (int i = 0; i < 30; i++)
            {
                chat.AddEventMessage("Note", "n" + i);
                chat.gameObject.SetActive(false);
            }
            chat.gameObject.SetActive(true);
            Game.Until(() => Events().Contains("Note: n29"), "the last message is in the chat");
            Assert.All(Enumerable.Range(0, 30), i => Assert.Contains("Note: n" + i, Events()));
        }

        [Fact]
        public void APlayersAttackRequestReachesTheGmAndIsApproved() { using var world = new GameWorld(); world.Run(typeof(UiJobTests), nameof(Attack)); }

        /// <summary>
        /// In one world the GM is the only client: it plays as a player (the role dropdown) to ask, and is the GM again
        /// to answer, on the request message of its own portrait.
        /// </summary>
        static void Attack()
        {
            Game.JoinNewCampaign("Attack Request");
            CreatureGuid attacker = PlaceGoblin(new float3(2, 0, 2)), victim = PlaceGoblin(new float3(4, 0, 2));

            var role = Field<TMP_Dropdown>(GUIManager.Instance, "_roleDropdown");
            role.value = 0;
            Game.Until(() => !LocalClient.IsInGmMode, "playing as a player");
            // The creature menu's attack.
            CreatureManager.AttackCreature(attacker, new float3(2, 0, 2), victim, new float3(4, 0, 2));
            Game.Until(() => Events().Any(e => e.Contains("tries to <color=green>ATTACK</color>")), "the request is in the chat");

            role.value = 1;
            Game.Until(() => LocalClient.IsInGmMode, "the GM again");
            UIEventMessage message = null;
            Game.Until(() => (message = Shown<UIEventMessage>().FirstOrDefault()) != null, "the request is on the GM's portrait");
            Assert.Contains("Goblin tries to <color=green>ATTACK</color> Goblin", Text(message, "_text"));
            message.Accept();

            Game.Until(() => Events().Any(e => e.Contains("allowed Goblin to attack Goblin")), "the approval is in the chat");
            Assert.True(!GmRequestManager.Instance.TryGetRequestQueue(LocalClient.Id, out var queue) || queue.Count == 0);
        }

        [Fact]
        public void ARolledDieIsShownInTheResultPanelAndTheChat() { using var world = new GameWorld(); world.Run(typeof(UiJobTests), nameof(Dice)); }

        static void Dice()
        {
            Game.JoinNewCampaign("Dice Roll");
            var d20 = Shown<UIAddDiceButton>().Single(b => Field<string>(b, "_resourceName") == "numbered1D20");
            var roll = GameObject.Find("GUI/DiceTray/Roll").GetComponent<EventTrigger>();

            // A left click on the D20 button puts one in the tray; a click on the roll button spawns it; a press and
            // release on the board throws it.
            Mouse(true);
            d20.GetComponent<EventTrigger>().OnPointerDown(Pointer());
            Mouse(false);
            Assert.Equal("1", Text(d20, "_numberedText"));
            Mouse(true);
            roll.OnPointerDown(Pointer());
            Mouse(false);
            roll.OnPointerClick(Pointer());
            Game.Until(() => BoardToolManager.CurrentTool is DiceBoardTool && Shown<Die>().Length == 1, "the die is out");
            Mouse(true);
            Game.Frames(10);
            Mouse(false);

            var result = GUIManager.DiceRollResult;
            Game.Until(() => result.gameObject.activeSelf, "the result panel shows", 1200);
            Assert.Equal("Rolled", Text(result, "_titleText"));
            int rolled = int.Parse(Text(Field<UIDiceScoreItem>(result, "_singleDiceScore"), "_text"));
            Assert.InRange(rolled, 1, 20);
            Game.Until(() => Shown<UIChatMessageRollResult>().Any(), "the roll is in the chat");
            var inChat = Shown<UIChatMessageRollResult>().Single();
            Assert.Equal(rolled.ToString(), Text(Field<UIDiceScoreItem>(inChat, "singleDiceScore"), "_text"));
        }

        [Fact]
        public void TheAtmospherePanelsTimeOfDayIsAppliedToTheBoard() { using var world = new GameWorld(); world.Run(typeof(UiJobTests), nameof(TimeOfDay)); }

        static void TimeOfDay()
        {
            Game.JoinNewCampaign("Time Of Day");
            // The left border's first button opens the atmosphere panel.
            var button = Shown<UI_BorderContainerButton>().First(b => b.transform.parent.parent.name == "LeftBorder" && b.transform.GetSiblingIndex() == 0);
            button.OnPointerClick(Pointer());
            UIAtmosphereSettings panel = null;
            Game.Until(() => (panel = Object.FindObjectOfType<UIAtmosphereSettings>()) != null, "the atmosphere panel is open");

            // The knob is taken a quarter turn left of straight up and let go: a quarter of the day.
            var knob = Field<UI_DailKnob>(panel, "_daytimeKnob");
            Player.PressKnob(knob, -100);
            Assert.Equal(0.25f, AtmosphereManager.GetCurrentReferenceData().TimeOfDay, 3);
            Game.Until(() => Mathf.Abs(Player.BoardAtmosphere().timeOfDay - 0.25f) < 0.001f, "the board's atmosphere has the time");
        }

        [Fact]
        public void TheLeftBorderHasAButtonPerPageOfTheRoleWhichOpensAndClosesItsPage() { using var world = new GameWorld(); world.Run(typeof(UiJobTests), nameof(Border)); }

        /// <summary>
        /// The GM on the board: one left border button per GM page; a first visit opens the tutorial page; the atmosphere
        /// page's button, clicked while another page slides in, switches the border to its page, a second click closes it;
        /// after F5 (play as a player) no page the GM alone sees has a button.
        /// </summary>
        static void Border()
        {
            Game.JoinNewCampaign("Border");
            var border = Field<UI_BorderContainer>(GUIManager.Instance, "_leftBornerContainer");
            UIContainerContent[] pages = Field<Transform>(border, "_contentContainer").GetComponentsInChildren<UIContainerContent>(true);
            var width = Field<RectTransform>(border, "_contentMover");
            UI_BorderContainerButton[] Buttons() => Shown<UI_BorderContainerButton>().Where(b => b.transform.parent.parent == border.transform).ToArray();
            // A GM's first visit to the campaign opens the tutorial page (the join waits for it).
            Game.Until(() => width.sizeDelta.x == 400f, "the border is open on the tutorial page");
            Assert.Equal(pages.Count(p => p.GMVisable), Buttons().Length);

            var atmosphere = Field<UIContainerContent>(GUIManager.Instance, "_AtmospherePanel");
            var button = Buttons().Single(b => b.transform.GetSiblingIndex() == atmosphere.transform.GetSiblingIndex());
            // Clicked while the building page slides in, the atmosphere page is the one the border ends on.
            var building = Field<UIContainerContent>(GUIManager.Instance, "_BuildingPanel");
            Buttons().Single(b => b.transform.GetSiblingIndex() == building.transform.GetSiblingIndex()).OnPointerClick(Pointer());
            Game.Until(() => building.gameObject.activeSelf, "the building page slides in");
            button.OnPointerClick(Pointer());
            Game.Until(() => atmosphere.gameObject.activeSelf && width.sizeDelta.x == 400f, "the border is open on the atmosphere page");
            button.OnPointerClick(Pointer());
            Game.Until(() => !atmosphere.gameObject.activeSelf && width.sizeDelta.x == 0f, "the border is closed");
            Assert.False(button.Selected);

            Game.Press("f5");
            Game.Until(() => !LocalClient.IsInGmMode, "playing as a player");
            Game.Frames(10);
            Assert.Equal(pages.Count(p => p.PlayerVisable), Buttons().Length);
        }

        [Fact]
        public void TheInitiativeQueueIsSetUpAndNextTurnAdvancesIt() { using var world = new GameWorld(); world.Run(typeof(UiJobTests), nameof(Initiative)); }

        static void Initiative()
        {
            Game.JoinNewCampaign("Initiative");
            CreatureGuid first = PlaceGoblin(new float3(2, 0, 2)), second = PlaceGoblin(new float3(6, 0, 2));

            GUIManager.Instance.SetPlayModeTurnbased();
            var initiative = Object.FindObjectOfType<UI_InitativeManager>();
            Game.Until(() => initiative != null && PlayMode.Instance.CurrentState.Is<PlayMode.TurnBased>(), "initiative mode");
            initiative.EditQueue();
            Assert.True(BoardToolManager.CurrentTool is TurnQueueEditBoardTool);
            Assert.True(Field<GameObject>(initiative, "_editPanel").activeSelf);
            // The creatures are clicked in turn order.
            ClickOn(first);
            ClickOn(second);
            Game.Until(() => InitiativeManager.TurnQueueEditList.Count == 2, "both are in the edited queue");
            initiative.ApplyEdit();
            Game.Until(() => InitiativeManager.TurnQueueList.SequenceEqual(new[] { first, second }), "the queue is set");

            initiative.SwitchCreature(0);
            Game.Until(() => InitiativeManager.CurrentTurnCreatureId == first, "the first's turn");
            initiative.SwitchCreature(1);
            Game.Until(() => InitiativeManager.CurrentTurnCreatureId == second, "next turn: the second's");
            Assert.Contains(Shown<UI_InitativePortraitItem>(), p => p.CreatureId == second && p.transform.localScale.x > 1.3f);
        }

        [Fact]
        public void TheAssetBrowsersSearchShowsTheAssetsOfATypedTag() { using var world = new GameWorld(); world.Run(typeof(UiJobTests), nameof(Search)); }

        static void Search()
        {
            Game.JoinNewCampaign("Asset Search");
            var browser = GUIManager.AssetBrowser;
            Game.Until(() => Shown<UIListItemClickEvents>().Any(f => f.transform.parent.name == "Folders"), "the browser lists its folders", 600);

            TMP_InputField field = Field<TMP_InputField>(Object.FindObjectOfType<AssetBrowserSearch>(), "_assetSearchField");
            field.ActivateInputField();
            field.text = "wal";
            Assert.Equal("wall", Text(Object.FindObjectOfType<AssetBrowserSearch>(), "_tagSuggestion"));
            field.DeactivateInputField();

            Assert.Equal("wall", Text(Shown<SearchTag>().Single(), "_text"));
            var shown = Shown<UI_AssetBrowserSlotItem>();
            Assert.Single(shown);
            Assert.True(AssetDb.TryGetIndexData(Field<NGuid>(shown[0], "_nGuid"), out var entry));
            Assert.Equal("Stone Wall", entry.Name);
        }

        [Fact]
        public void APhotoIsTakenAndACutsceneShotIsAddedPlayedSavedAndOpened() { using var world = new GameWorld(); world.Run(typeof(UiJobTests), nameof(PhotoAndCutscene)); }

        static void PhotoAndCutscene()
        {
            Game.JoinNewCampaign("Photos");
            string photos = Path.Combine(Application.dataPath, "Photos");
            if (Directory.Exists(photos)) Directory.Delete(photos, true);
            if (Directory.Exists(SequencerManager.GetSaveFolder())) Directory.Delete(SequencerManager.GetSaveFolder(), true);

            BoardToolManager.Instance.SwitchToTool<PhotoModeBoardTool>();
            var gui = Object.FindObjectOfType<GUIPhotoMode>();
            Assert.NotNull(gui);
            // The rig is the board tool manager's prefab's: its sliders' listeners came with the copy, calling its own GUI.
            Field<UnityEngine.UI.Slider>(gui, "uiVignette").value = 0.4f;
            Assert.Equal(0.4f, gui.GetVignette());
            gui.TakePhoto();
            Game.Until(() => Directory.Exists(photos) && Directory.GetFiles(photos, "TS_*.png").Length == 1, "the photo is written");
            Game.Frames(130);
            BoardToolManager.CurrentTool.SwitchToOwnDefaultTool();

            // The cinema tool opens the sequencer; the camera lane's add button adds a shot where the needle is, and P
            // plays the cutscene from its start.
            BoardToolManager.Instance.SwitchToTool<CinemaBoardTool>();
            var sequencer = Object.FindObjectOfType<UI_GameSequencer>();
            Assert.NotNull(sequencer);
            Shown<UI_LaneHeader>().Single(h => Text(h, "title") == "Camera").AddClip();
            GameSequenceCutscene cutscene = sequencer.SequencerManager.CutsceneData;
            Assert.Equal(1, cutscene.cameraCurveClips.Count);
            sequencer.UpdateClips(cutscene);
            Assert.Single(Shown<UI_SequenceClip>());

            Game.Press("p");
            Game.Until(() => cutscene.IsPlaying && cutscene.CurrentTime > 0.5f, "the cutscene plays");

            // Stopped, a second shot added where the needle is, the sequence saved under the name typed into the save
            // dialog (which leaves the tool), then, the tool opened again, opened from the file list (the file picked):
            // its shots' camera keys are back, the list closed.
            Game.Press("p");
            Shown<UI_LaneHeader>().Single(h => Text(h, "title") == "Camera").AddClip();
            sequencer.SequencerManager.Save();
            Player.SubmitTyped("Two Shots");
            BoardToolManager.Instance.SwitchToTool<CinemaBoardTool>();
            sequencer.SequencerManager.OpenFiles();
            Shown<GameSequencer.FileList.FileListItem>().Single(i => Text(i, "text") == "Two Shots").OnPointerClick(Pointer());
            GameSequenceCutscene opened = sequencer.SequencerManager.CutsceneData;
            Assert.NotSame(cutscene, opened);
            Assert.Equal(2, opened.cameraCurveClips.Count);
            for (int i = 0; i < 2; i++)
            {
                Keyframe key = Assert.Single(opened.cameraCurveClips.clips[i].GetKeysForViewing.curve.keys);
                Assert.Equal(cutscene.cameraCurveClips.clips[i].GetKeysForViewing.curve.keys[0], key);
            }
            Assert.False(Field<GameSequencer.FileList.FileList>(sequencer.SequencerManager, "fileList").gameObject.activeSelf);
            Assert.Empty(Shown<GameSequencer.FileList.FileListItem>());
        }

        [Fact]
        public void ASettingAReboundKeyAndAWindowSizeAreKeptForTheNextStart()
        {
            using (var world = new GameWorld()) world.Run(typeof(UiJobTests), nameof(ChangeSettings));
            using (var world = new GameWorld()) world.Run(typeof(UiJobTests), nameof(ReadSettingsBack));
        }

        static void ChangeSettings()
        {
            File.Delete(GameSettings.SettingFilePath);
            File.Delete(GameSettings.KeybindingFilePath);
            Game.JoinNewCampaign("Settings");

            Object.FindObjectOfType<UI_ToggleSettings>().ToggleSettings();
            var settings = Object.FindObjectOfType<GameSettings>();
            Assert.NotNull(settings);
            // The UI scale list: 1.25 times the screen's own scale.
            float screenScale = GameSettings.UIScale;
            var scale = Shown<UI_GetSettings>().Single(s => Field<string>(s, "settingsKey") == "SettingUIScaleV2");
            scale.GetComponent<TMP_Dropdown>().value = 5;
            Assert.Equal(screenScale * 1.25f, GameSettings.UIScale);

            // The flash light's row: clicked, then the key it is to be.
            var row = Shown<UIKeybinding>().Single(k => k.name == "ToggleFlashLight");
            row.GetComponent<UIListItemClickEvents>().OnPointerClick(Pointer());
            Game.Press("l");
            Assert.Equal("L", Text(row, "keyNameText"));

            settings.ApplyButton();
            Assert.False(settings.gameObject.activeSelf);
            Assert.True(File.Exists(GameSettings.KeybindingFilePath));

            // Opened again, another of the display's sizes picked; Apply asks to keep it, and Keep is pressed.
            Object.FindObjectOfType<UI_ToggleSettings>().ToggleSettings();
            var resolution = Field<TMP_Dropdown>(settings, "_resolutionDropDown");
            resolution.value = resolution.options.FindIndex(o => o.text == "1600 x 900");
            settings.ApplyButton();
            var prompt = Object.FindObjectOfType<SystemMessageNormal>();
            Assert.Equal("Apply Display Settings", Text(prompt, "_titleLabel"));
            Assert.Equal("Keep", Text(prompt, "_acceptText"));
            prompt.PressAcceptBtn();
        }

        static void ReadSettingsBack()
        {
            Game.JoinNewCampaign("Settings Again");
            Game.Frames(10);
            Assert.Equal(5, GameSettings.GraphicsCollection.GetSettingPair("SettingUIScaleV2").Value);
            Assert.Equal(GameSettings.UIScale, GUIManager.GetCanvas().GetComponent<UnityEngine.UI.CanvasScaler>().scaleFactor);
            Assert.Equal("<Keyboard>/l", ControllerManager.GameInput.InGameMap.ToggleFlashLight.bindings[0].effectivePath);
            Assert.Equal((1600, 900), (Screen.width, Screen.height));
            File.Delete(GameSettings.SettingFilePath);
            File.Delete(GameSettings.KeybindingFilePath);
        }

        // ---- helpers

        /// <summary>A goblin (the content pack's creature) put on the board as the creature tool puts one; returns it once shown.</summary>
        static CreatureGuid PlaceGoblin(float3 position)
        {
            NGuid goblin = AssetDb.GetGroupsByKind(AssetDb.DbEntry.EntryKind.Creature).SelectMany(g => g.Entries).Single(e => e.Name == "Goblin").Id;
            var before = CreaturePresenter.AllCreatureAssets.Select(a => a.CreatureId).ToArray();
            CreatureManager.CreateAndAddNewCreature(new CreatureDataV2(goblin), position, Quaternion.identity);
            CreatureGuid placed = default;
            Game.Until(() => (placed = CreaturePresenter.AllCreatureAssets.Select(a => a.CreatureId).FirstOrDefault(id => !before.Contains(id))) != default, "the goblin is on the board");
            return placed;
        }

        /// <summary>A left click at the creature's place on screen (a second click soon after would be a double click).</summary>
        static void ClickOn(CreatureGuid creature)
        {
            CreaturePresenter.TryGetAsset(creature, out var asset);
            Vector3 screen = CameraController.GetCamera().WorldToScreenPoint(asset.transform.position + Vector3.up * 0.5f);
            Game.MoveMouseTo(screen);
            Mouse(true);
            Game.Frames(2);
            Mouse(false);
            Game.Frames(60);
        }

        static void Mouse(bool down)
        {
            InputState.Change((ButtonControl)UnityEngine.InputSystem.Mouse.current.leftButton, down ? 1f : 0f);
            Game.Frames(1);
        }

        static PointerEventData Pointer(Vector2 position = default) => new PointerEventData(EventSystem.current) { position = position };

        /// <summary>The active components of the type in the loaded scenes.</summary>
        static T[] Shown<T>() where T : Component => Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        static string Text(Component owner, string field) => Field<TMP_Text>(owner, field).text;

        /// <summary>The chat's event messages (title and text).</summary>
        static string[] Events() => Shown<UIChatMessageEvent>().Select(e => Text(e, "titleText") + ": " + Text(e, "text")).ToArray();
    }
}
