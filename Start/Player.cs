// The player's part, when the command line asks for it: once signed in with the campaign list shown, the player
// creates a campaign (--create-campaign NAME) with the main menu's own controls (its create button, the name typed
// into the dialog that asks for it, the dialog's accept button), and (--join) picks the first campaign listed and
// presses play (after the campaign's upgrade with --upgrade, Player.Panels.cs), or (--redeem-invite CODE) types an
// invite code into the join field and presses redeem. On the board, a game master may (--make-unique) place a
// creature and make it unique (the creature menu's item), (--place-creature) place one (Player.Creature.cs), and
// (--invite) make an invite code for the campaign with the invite panel and print it (Player.Panels.cs, with the
// other panels' steps); once another player is on the board, it places a tile (--place-tile) and says a line in
// chat (--chat TEXT), as the build and chat tools do (the chat tool
// speaks as the creature selected: the one clicked for the menu), and (--cutscene) goes into cutscene mode, adds a shot
// in the shot panel and focuses it, then saves a sequence of two shots and opens it (Player.Sequence.cs); a player
// may (--window-size WxH) pick that window size in the settings panel and keep it (Player.WindowSize.cs). Once done
// there, a player may (--leave) press Escape and, in the exit menu, go back to the main menu. What the player sees of
// the others' doing is printed: the campaign's unique creatures, the tiles on the board, the play mode, the cutscene
// focus, the creatures on the board. A GM may (--atmosphere-block) place an atmosphere block and apply it from its
// piece's menu (Player.AtmosphereBlock.cs), and (--border) open and close the atmosphere page with its left border
// button and play as a player (Player.Border.cs). It acts between frames, as input comes in.
using System;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using DataModel;
using GarteTro;
using TMPro;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Start
{
    public sealed partial class Player
    {
        public string CreateCampaign;
        public bool Join;
        public string RedeemInvite;
        public bool MakeUnique;
        public bool Invite;
        public bool PlaceTile;
        public string Chat;
        public bool Cutscene;
        public bool Leave;
        int m_Step;
        int m_LeaveStep;
        CampaignUIListItem m_Row;
        bool m_Placed;
        int m_TilesSeen;
        int m_UniquesSeen;
        string m_PlayModeSeen;
        NGuid m_FocusSeen;

        public void Act()
        {
            switch (m_Step)
            {
                case 0:
                    var panel = UnityEngine.Object.FindObjectOfType<CampaignPanel>();
                    if (panel == null || !BackendManager.HasConnectionToBackend) return;
                    if (CreateCampaign != null)
                    {
                        Console.WriteLine("[Player] clicks: create campaign");
                        panel.CreateCampaign();
                    }
                    m_Step = CreateCampaign != null ? 1 : 2;
                    break;
                case 1:
                    var dialog = UnityEngine.Object.FindObjectOfType<SystemMessageTextField>();
                    if (dialog == null) return;
                    Console.WriteLine($"[Player] types \"{CreateCampaign}\" and clicks: {SceneBuild.Field<TextMeshProUGUI>(dialog, "_acceptText").text}");
                    SubmitTyped(CreateCampaign);
                    m_Step = 2;
                    break;
                case 2:
                    if (RedeemInvite != null)
                    {
                        var join = UnityEngine.Object.FindObjectOfType<HostOrJoin>();
                        Console.WriteLine($"[Player] types invite code \"{RedeemInvite}\" and clicks: redeem");
                        SceneBuild.Field<TMP_InputField>(join, "_joinIDInput").text = RedeemInvite;
                        join.RedeemInvite();
                        m_Step = 4;
                        return;
                    }
                    if (Upgrade) UpgradeCampaign();
                    // A board is joined once the campaign's upgrade is done.
                    if (!Join || Upgrade) return;
                    // A row is clicked once it has been on screen for a frame.
                    if (m_Row == null)
                    {
                        m_Row = UnityEngine.Object.FindObjectOfType<CampaignUIListItem>();
                        return;
                    }
                    Console.WriteLine($"[Player] clicks campaign: {m_Row.GetCampaignData().Alias}");
                    m_Row.Click();
                    m_Step = 3;
                    break;
                case 3:
                    Console.WriteLine("[Player] clicks: play");
                    UnityEngine.Object.FindObjectOfType<HostOrJoin>().PlayButton();
                    m_Step = 4;
                    break;
                case 4:
                    if (BoardSessionManager.InBoard) OnBoard();
                    break;
            }
        }

        void OnBoard()
        {
            if (CampaignSessionManager.UniqueCreaturesInfo.Count != m_UniquesSeen)
            {
                m_UniquesSeen = CampaignSessionManager.UniqueCreaturesInfo.Count;
                Console.WriteLine($"[Player] sees the campaign's unique creatures: {BounceMisc.Join(", ", CampaignSessionManager.UniqueCreaturesInfo, u => u.Data.UniqueId.Value)}");
            }
            int tiles = PresentedAssets();
            if (tiles != m_TilesSeen) Console.WriteLine($"[Player] sees {m_TilesSeen = tiles} tile(s) on the board");
            string playMode = PlayMode.Instance.CurrentState.GetType().Name;
            if (playMode != m_PlayModeSeen) Console.WriteLine($"[Player] sees play mode {m_PlayModeSeen = playMode}");
            if (CutsceneManager.CutsceneFocus.Guid != m_FocusSeen)
                Console.WriteLine($"[Player] sees the cutscene focus on shot {m_FocusSeen = CutsceneManager.CutsceneFocus.Guid}, the camera in {CameraController.Instance.CurrentState}");

            if (MakeUnique)
            {
                if (CreaturePresenter.AllCreatureAssets.Count == 0)
                {
                    if (m_Placed) return;
                    using var creatures = AssetDb.Creatures.GetKeyArray(Allocator.Temp);
                    if (creatures.Length == 0)
                    {
                        Console.WriteLine("[Player] finds no creature in the loaded content");
                        MakeUnique = false;
                        return;
                    }
                    NGuid creature = creatures[0];
                    Console.WriteLine($"[Player] places creature {creature}");
                    CreatureManager.CreateAndAddNewCreature(new CreatureDataV2(creature), new float3(1, 0, 1), Quaternion.identity);
                    m_Placed = true;
                    return;
                }
                CreatureGuid id = CreaturePresenter.AllCreatureAssets[0].CreatureId;
                Console.WriteLine($"[Player] clicks creature {id.Value}, menu: make unique");
                LocalClient.SelectedCreatureId = id;
                CreatureManager.MakeCreatureUnique(id);
                MakeUnique = false;
            }
            if (Invite) InvitePanel();
            if (Boards) BoardsPanel();
            // Another player is on the board once it has its id in the board's data.
            if ((PlaceTile || Chat != null) && BoardSessionManager.ClientDataModelIds.Count > 1)
            {
                if (PlaceTile && TileAsset(out NGuid tile))
                {
                    Console.WriteLine($"[Player] places tile {tile} at (2, 0, 2)");
                    PlaceableManager.Instance.LoadPlaceablePrototype(null, tile);
                    BoardBuilder.AddAsset(PlaceableKind.Tile, tile, new float3(2, 0, 2), 0);
                }
                if (Chat != null)
                {
                    Console.WriteLine($"[Player] says in chat: {Chat}");
                    ChatManager.SendChatMessage(Chat, LocalClient.SelectedCreatureId == default ? LocalPlayer.Id.Value : LocalClient.SelectedCreatureId.Value);
                }
                PlaceTile = false;
                Chat = null;
            }
            if (Cutscene && BoardSessionManager.ClientDataModelIds.Count > 1) ShootCutscene();
            Creatures();
            PlaceBookmark();
            if (WindowSize != null) ChangeWindowSize();
            if (AtmosphereBlock) PlaceAtmosphereBlock();
            if (Border) LeftBorder();
            if (Leave && WindowSize == null && !AtmosphereBlock && !Border && !Cutscene && !MakeUnique && !Invite && !Boards && !PlaceTile && Chat == null) LeaveBoard();
        }

        /// <summary>
        /// The GM's cutscene: the play mode button, the shot panel's add button once it is open, then a click on the shot
        /// once its thumbnail shows (which focuses it for the party).
        /// </summary>
        void ShootCutscene()
        {
            if (!PlayMode.Instance.CurrentState.Is<PlayMode.Cutscene>())
            {
                Console.WriteLine("[Player] clicks: cutscene mode");
                GUIManager.Instance.SetPlayModeCutscene();
                return;
            }
            var panel = UnityEngine.Object.FindObjectOfType<UI_Cutscene>();
            if (panel == null) return;
            var shot = UnityEngine.Object.FindObjectOfType<UI_CamCacheItem>();
            if (shot == null && CutsceneManager.Cutscenes.Count == 0)
            {
                Console.WriteLine("[Player] clicks in the shot panel: add shot");
                panel.AddScreen();
            }
            else if (shot != null)
            {
                Console.WriteLine($"[Player] clicks shot {shot.Id}");
                shot.SyncCamera();
                Cutscene = false;
                SaveAndOpenSequence();
            }
        }

        /// <summary>Escape (down a frame, then up), the exit menu's Main Menu button once the menu is open, the dialog's Yes.</summary>
        void LeaveBoard()
        {
            var key = (UnityEngine.InputSystem.Controls.ButtonControl)UnityEngine.InputSystem.Keyboard.current["escape"];
            var menu = UnityEngine.Object.FindObjectOfType<GUIExitMenu>();
            switch (m_LeaveStep)
            {
                case 0:
                    Console.WriteLine("[Player] presses Escape");
                    UnityEngine.InputSystem.LowLevel.InputState.Change(key, 1f);
                    break;
                case 1:
                    UnityEngine.InputSystem.LowLevel.InputState.Change(key, 0f);
                    break;
                case 2:
                    if (!menu.GetComponent<Canvas>().enabled) return;
                    Console.WriteLine("[Player] sees the exit menu, clicks: Main Menu");
                    menu.transform.Find("MainMenu").GetComponent<UnityEngine.UI.Button>().OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
                    break;
                case 3:
                    // The menu's question (never the release settings message, whose OK quits).
                    var dialog = UnityEngine.Object.FindObjectOfType<SystemMessageNormal>();
                    string title = SceneBuild.Field<TextMeshProUGUI>(dialog, "_titleLabel").text;
                    if (title != "Back to Main Menu") return;
                    Console.WriteLine($"[Player] sees \"{title}\", clicks: {SceneBuild.Field<TextMeshProUGUI>(dialog, "_acceptText").text}");
                    dialog.PressAcceptBtn();
                    Leave = false;
                    break;
            }
            m_LeaveStep++;
        }

        /// <summary>The tiles and props the board shows around its origin.</summary>
        static unsafe int PresentedAssets()
        {
            int count = 0;
            BoardSessionManager.Instance.VisitAllPresentedAssetsInBounds(new Bounds(Vector3.zero, new Vector3(200, 100, 200)), new AssetCounter { Count = &count });
            return count;
        }

        unsafe struct AssetCounter : PlacableVisitor<AssetCounter>
        {
            public int* Count;

            public void Visit(in PlaceableLayout placeableLayout, in Placeable placeable, ref ShaderState shaderState, float time) => (*Count)++;
        }

        /// <summary>The first tile of the loaded content.</summary>
        static bool TileAsset(out NGuid tile)
        {
            using var ids = AssetDb.Placeables.GetKeyArray(Allocator.Temp);
            foreach (NGuid id in ids)
                if (AssetDb.GetPlaceableData(id).Value.Kind == PlaceableKind.Tile)
                {
                    tile = id;
                    return true;
                }
            Console.WriteLine("[Player] finds no tile in the loaded content");
            tile = default;
            return false;
        }
    }
}
