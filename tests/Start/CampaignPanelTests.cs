/*
 * Drives the game master's campaign panels on a joined board through their own components: each
 * scenario starts with Game.JoinNewCampaign, calls the panels' methods or clicks their border
 * buttons, and waits with Game.Until for the UI or session to catch up. The outcome is then
 * checked against the server, by fetching its board list or by redeeming a code. Private fields
 * are read through SceneBuild.Field. Rows and Shown search the loaded scenes afresh on each call,
 * so a list that was rebuilt since the last frame is never held stale.
 */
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
    /// The campaign's panels on a joined board (the start's UI and Systems scenes), used as the game master uses them:
    /// the board panel's boards and published copies, the invite codes, and the campaign upgrade.
    /// </summary>
    public class CampaignPanelTests
    {
        [Fact]
        public void ANewBoardIsMadeSetDefaultAndTheOldOneDeletedFromTheBoardsPanel() { using var world = new GameWorld(); world.Run(typeof(CampaignPanelTests), nameof(Boards)); }

        static void Boards()
        {
            Game.JoinNewCampaign("Boards Panel");
            // Kept so the new board can be told apart by its id once it is joined.
            BoardInfo first = BoardSessionManager.CurrentBoardInfo;
            var panel = OpenBoardPanel();
            // A new campaign has one board, so the panel lists one row.
            Game.Until(() => Rows().Length == 1, "the board's row is listed");

            // Joining the new board rebuilds the border's buttons, which can close the panel, so
            // it is opened again below.
            panel.NewBoard();
            Game.Until(() => BoardSessionManager.InBoard && BoardSessionManager.CurrentBoardInfo.Id != first.Id, "the new board is joined");
            BoardGuid made = BoardSessionManager.CurrentBoardInfo.Id;
            panel = OpenBoardPanel();
            Game.Until(() => Rows().Length == 2, "both boards are listed");

            // Single fails if the id is missing or listed twice, so this also checks the list
            // holds each board once.
            Rows().Single(r => r.Id == made).Default();
            Game.Until(() => Field<GameObject>(Rows().Single(r => r.Id == made), "_defaultCheckmark").activeSelf, "the new board is marked default");

            Rows().Single(r => r.Id == first.Id).Delete();
            // The delete asks for the word to be typed; the player answers that dialog.
            Player.ConfirmTyped("DELETE");
            Game.Until(() => CampaignSessionManager.MostRecentBoardList.Count == 1, "the board is deleted");
            // The panel lists what is left (opened again where the delete's dialog closed it).
            if (Object.FindObjectOfType<UIGmBoardsPanel>() == null) OpenBoardPanel();
            Game.Until(() => Rows().Length == 1, "the old board's row is gone");

            // The server's list: the new board alone, and the default.
            BoardInfo[] boards = null;
            // The callback fills boards; it stays null until the server answers, which the next
            // wait relies on.
            CampaignSessionManager.FetchBoardInfoFromServer(0, false, (_, infos) => boards = infos, null);
            Game.Until(() => boards != null, "the server's board list");
            // Assert.Single both checks that one board is left and returns it.
            Assert.Equal(made, Assert.Single(boards).Id);
            Assert.Equal(made, CampaignSessionManager.MostRecentDefaultBoardId);
        }

        [Fact]
        public void APublishedCopyIsImportedThroughTheBoardsPanelsFieldAndJoinedFromItsRow() { using var world = new GameWorld(); world.Run(typeof(CampaignPanelTests), nameof(PublishAndImport)); }

        static void PublishAndImport()
        {
            Game.JoinNewCampaign("Published Boards");
            var panel = OpenBoardPanel();
            var copies = Object.FindObjectOfType<UIPublishedCopiesBoard>();
            copies.PublishCopyOfCurrentBoard();
            UI_GenericListCatagory group = null;
            // The assignment inside the condition keeps the group found, so it can be expanded
            // once the wait ends.
            Game.Until(() => (group = Shown<UI_GenericListCatagory>().FirstOrDefault()) != null, "the copy's group is listed");
            Assert.Equal("All copies 1/500", Field<TMP_Text>(copies, "boardCount").text);
            // Expanded so its copy's row shows; exactly one row is then expected.
            group.ToggleExpand();
            var copy = Assert.Single(Shown<UIPublishedCopyBoardItem>());
            string link = Field<TMP_InputField>(copy, "input").text;
            Assert.StartsWith(PublishedBoardManager.URI_HEADER, link);

            // The field is set directly; ImportBoard reads the link from it.
            Field<TMP_InputField>(panel, "_importBoardField").text = link;
            panel.ImportBoard();
            Game.Until(() => Rows().Length == 2, "the imported board is listed");
            // The copy keeps its source's title, so both rows read the same; the emptied field
            // shows the import cleared it.
            Assert.Equal(new[] { "Default board", "Default board" }, Rows().Select(r => Field<TMP_Text>(r, "_title").text));
            Assert.Equal("", Field<TMP_InputField>(panel, "_importBoardField").text);

            // The imported board joined from its row.
            BoardGuid first = BoardSessionManager.CurrentBoardInfo.Id, imported = Rows().Single(r => r.Id != first).Id;
            // The imported board is the row whose id is not the current board's.
            Rows().Single(r => r.Id == imported).Join();
            Game.Until(() => BoardSessionManager.InBoard && BoardSessionManager.CurrentBoardInfo.Id == imported, "the imported board is joined");
        }

        [Fact]
        public void AnInviteCodeIsMadeAndRevokedFromTheInvitePanel() { using var world = new GameWorld(); world.Run(typeof(CampaignPanelTests), nameof(Invite)); }

        static void Invite()
        {
            Game.JoinNewCampaign("Invites");
            // The panel's transform is passed; Click finds its button by the panel's place in the
            // border.
            Click(Object.FindObjectOfType<GUIManager>().transform.Find("RightBorder/Content/InvitePanel"));
            var invites = Object.FindObjectOfType<UIInviteCodes>();
            // Requiring the loading icon off keeps an empty list during loading from passing as no
            // code.
            Game.Until(() => Field<GameObject>(invites, "_emptyText").activeSelf && !Field<GameObject>(invites, "_loadingIcon").activeSelf, "the panel shows no code");

            invites.GenerateInviteCode();
            UIInviteCodeListItem row = null;
            Game.Until(() => (row = Shown<UIInviteCodeListItem>().SingleOrDefault()) != null, "the code is listed");
            string code = Field<TMP_InputField>(row, "_input").text;
            // Making a code puts it on the clipboard, the same text the row shows.
            Assert.Equal(GUIUtility.systemCopyBuffer, code);
            Assert.StartsWith("47h ", Field<TMP_Text>(row, "_time").text);

            row.Invalidate();
            Game.Until(() => Shown<UIInviteCodeListItem>().Length == 0 && Field<GameObject>(invites, "_emptyText").activeSelf, "the code is gone");
            // The server no longer takes it.
            string refused = null;
            // Success sets refused to "" and failure to the error, so the NotEqual below passes
            // only through the error callback.
            CampaignSessionManager.RedeemInvite(code, _ => refused = "", e => refused = e);
            Game.Until(() => refused != null, "the redeem is answered");
            Assert.NotEqual("", refused);
        }

        [Fact]
        public void ACampaignDowngradedFromItsInfoPanelIsUpgradedAgainWithItsBoardsAndCreatures() { using var world = new GameWorld(); world.Run(typeof(CampaignPanelTests), nameof(Upgrade)); }

        /// <summary>
        /// The game master places a goblin and leaves for the main menu; there the owner's campaign is taken back to the
        /// older version with the info panel's downgrade (the server keeps its boards, and the board's creatures in the
        /// older list the upgrade fetches, as they were before early access), upgraded with its upgrade button, and its
        /// board joined again.
        /// </summary>
        static void Upgrade()
        {
            Game.JoinNewCampaign("Old Keep");
            // Single fails unless exactly one creature entry is named Goblin.
            NGuid goblin = AssetDb.GetGroupsByKind(AssetDb.DbEntry.EntryKind.Creature).SelectMany(g => g.Entries).Single(e => e.Name == "Goblin").Id;
            CreatureManager.CreateAndAddNewCreature(new CreatureDataV2(goblin), new float3(2, 0, 2), Quaternion.identity);
            CreatureGuid placed = default;
            // A default id means no creature yet; the id is kept to find the same goblin after the
            // upgrade.
            Game.Until(() => (placed = CreaturePresenter.AllCreatureAssets.Select(a => a.CreatureId).FirstOrDefault()) != default, "the goblin is on the board");
            Game.Player.Leave = true;
            // Waits both for a campaign row on the menu and for the UI scene to be unloaded, with
            // a longer limit of 1200 frames.
            Game.Until(() => Object.FindObjectOfType<CampaignUIListItem>() != null && !SceneManager.GetSceneByName("UI").IsValid(), "back at the main menu", 1200);
            Game.Frames(1);
            Object.FindObjectOfType<CampaignUIListItem>().Click();
            Game.Until(() => CampaignSessionManager.InCampaign, "the campaign is selected");
            var info = Object.FindObjectOfType<CampaignInfoPanel>();
            // As the waits below read it, index 1 shows the owner's campaign as too old and index
            // 0 as current.
            var states = Field<GameObject[]>(info, "campaignOwnershipState");

            info.DowngradeSelectedCampaign();
            Player.ConfirmTyped("DOWNGRADE");
            Game.Until(() => states[1].activeSelf, "the panel shows the owner's campaign as too old");

            info.UpgradeCampaign();
            var progress = Field<TMP_Text>(Object.FindObjectOfType<ProcessItemsPanel>(), "processingText");
            // The upgrade fetches and converts boards, so the wait allows 1800 frames.
            Game.Until(() => progress.text == "Campaign Upgrade Complete", "the upgrade is complete", 1800);
            Assert.Equal(BoardUpgrader.UpgradeState.Succeeded, BoardUpgrader.LastState);
            // One item of one was processed, the campaign's only board.
            Assert.Contains("1/1", Field<TMP_Text>(Object.FindObjectOfType<ProcessItemsPanel>(), "itemsProcessedText").text);
            Game.Until(() => states[0].activeSelf, "the panel shows the owner's campaign as current");

            BoardInfo[] boards = null;
            CampaignSessionManager.FetchBoardInfoFromServer(0, false, (_, infos) => boards = infos, null);
            Game.Until(() => boards != null, "the server's board list");
            // After the upgrade the server reports a version other than 0 for the single board.
            Assert.NotEqual(0, Assert.Single(boards).Version);

            Object.FindObjectOfType<HostOrJoin>().PlayButton();
            Game.Until(() => BoardSessionManager.InBoard, "the board is joined again", 3600);
            Game.Until(() => CreaturePresenter.AllCreatureAssets.Any(a => a.CreatureId == placed), "the goblin is on the board after the join");
            CreatureManager.TryGetCreatureData(placed, out var data);
            // The creature kept after the join holds one board asset, the goblin it was made from.
            Assert.Equal(goblin, data.BoardAssetIds.Single());
            Assert.True(math.distance(data.Position, new float3(2, 0, 2)) < 1f, "the goblin stands where it was placed");
        }

        /// <summary>The board panel opened by its button on the left border (the button's place is the panel's); clicked
        /// again where the border closed it as it made its buttons anew (a change of the GM status, as a board is joined).</summary>
        static UIGmBoardsPanel OpenBoardPanel()
        {
            UIGmBoardsPanel panel = null;
            // At most five clicks, each waited on for up to 120 frames; the panel assigned in the
            // inner condition ends both loops once found.
            for (int click = 0; click < 5 && panel == null; click++)
            {
                Click(Object.FindObjectOfType<GUIManager>().transform.Find("LeftBorder/Content/BoardPanel"));
                for (int frame = 0; frame < 120 && (panel = Object.FindObjectOfType<UIGmBoardsPanel>()) == null; frame++) Game.Frames(1);
            }
            // Reached only when no click opened the panel within those frames.
            Assert.True(panel != null, "the board panel is open");
            return panel;
        }

        /// <summary>Clicks the border button of the panel (a border container's button opens the panel in its place).</summary>
        static void Click(Transform panel)
        {
            // The panel's grandparent is the border; its buttons sit two levels under that border
            // too.
            Transform border = panel.parent.parent;
            // Waits until the border's buttons exist, since a change of GM status makes them anew.
            Game.Until(() => Shown<UI_BorderContainerButton>().Any(b => b.transform.parent.parent == border), "the border's buttons");
            // The button whose sibling index equals the panel's opens that panel; First fails if
            // none matches.
            Shown<UI_BorderContainerButton>().First(b => b.transform.parent.parent == border && b.transform.GetSiblingIndex() == panel.GetSiblingIndex())
                .OnPointerClick(Pointer());
        }

        static UIGmBoardPanelBoardItem[] Rows() => Shown<UIGmBoardPanelBoardItem>();

        /// <summary>
        /// A new event each call, bound to the current event system, as the handlers expect.
        /// </summary>
        static PointerEventData Pointer() => new PointerEventData(EventSystem.current);

        /// <summary>
        /// Only active components are found, so a closed panel's items drop out of the counts.
        /// </summary>
        static T[] Shown<T>() where T : Component => Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
    }
}
