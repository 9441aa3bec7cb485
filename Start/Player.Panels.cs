// The player's use of the campaign's panels (see Player.cs), when the command line asks for it: the game master on the
// board (--boards) opens the board panel, presses New Board, sets the new board default from its row and deletes the
// first (typing DELETE), then publishes a copy of the board from the published copies, imports it through the
// import field and joins it from its row; (--invite) opens the invite panel, makes a code and prints it, and (--revoke-invite) revokes it. At the
// main menu (--upgrade) the owner selects the first campaign, downgrades it with the campaign info panel (typing
// DOWNGRADE) and upgrades it again with its upgrade button. What the panels then show is printed.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Start
{
    public sealed partial class Player
    {
        public bool Boards;
        public bool RevokeInvite;
        public bool Upgrade;
        int m_BoardsStep;
        BoardGuid m_FirstBoard;
        UIInviteCodeListItem m_Code;
        int m_UpgradeStep;
        string m_Progress;

        /// <summary>The board panel's jobs, a step a frame once what the last step waits on is shown.</summary>
        void BoardsPanel()
        {
            var panel = UnityEngine.Object.FindObjectOfType<UIGmBoardsPanel>();
            var rows = Shown<UIGmBoardPanelBoardItem>();
            switch (m_BoardsStep)
            {
                case 0:
                    m_FirstBoard = BoardSessionManager.CurrentBoardInfo.Id;
                    if (OpenBoardPanel()) m_BoardsStep++;
                    break;
                case 1:
                    if (rows.Length != 1) return;
                    PrintRows(rows);
                    Console.WriteLine("[Player] clicks: New Board");
                    panel.NewBoard();
                    m_BoardsStep++;
                    break;
                case 2:
                    if (!BoardSessionManager.InBoard || BoardSessionManager.CurrentBoardInfo.Id == m_FirstBoard) return;
                    if (OpenBoardPanel()) m_BoardsStep++;
                    break;
                case 3:
                    if (rows.Length != 2) return;
                    PrintRows(rows);
                    var made = rows.Single(r => r.Id != m_FirstBoard);
                    Console.WriteLine($"[Player] clicks: Default on {Title(made)}");
                    made.Default();
                    m_BoardsStep++;
                    break;
                case 4:
                    if (!rows.Any(r => r.Id != m_FirstBoard && SceneBuild.Field<GameObject>(r, "_defaultCheckmark").activeSelf)) return;
                    PrintRows(rows);
                    var first = rows.Single(r => r.Id == m_FirstBoard);
                    Console.WriteLine($"[Player] clicks: Delete on {Title(first)}, types \"DELETE\" and clicks: OK");
                    first.Delete();
                    ConfirmTyped("DELETE");
                    m_BoardsStep++;
                    break;
                case 5:
                    if (rows.Length != 1) return;
                    PrintRows(rows);
                    Console.WriteLine("[Player] clicks: publish copy");
                    UnityEngine.Object.FindObjectOfType<UIPublishedCopiesBoard>().PublishCopyOfCurrentBoard();
                    m_BoardsStep++;
                    break;
                case 6:
                    var group = UnityEngine.Object.FindObjectOfType<UI_GenericListCatagory>();
                    if (group == null) return;
                    group.ToggleExpand();
                    string link = SceneBuild.Field<TMP_InputField>(UnityEngine.Object.FindObjectOfType<UIPublishedCopyBoardItem>(), "input").text;
                    Console.WriteLine($"[Player] published copies: {SceneBuild.Field<TMP_Text>(UnityEngine.Object.FindObjectOfType<UIPublishedCopiesBoard>(), "boardCount").text}, the copy's link {link}");
                    Console.WriteLine("[Player] types the link into the import field and clicks: import");
                    SceneBuild.Field<TMP_InputField>(panel, "_importBoardField").text = link;
                    panel.ImportBoard();
                    m_BoardsStep++;
                    break;
                case 7:
                    if (rows.Length != 2) return;
                    PrintRows(rows);
                    var imported = rows.First(r => r.Id != BoardSessionManager.CurrentBoardInfo.Id);
                    m_FirstBoard = imported.Id;
                    Console.WriteLine($"[Player] clicks: Join on {Title(imported)}");
                    imported.Join();
                    m_BoardsStep++;
                    break;
                case 8:
                    if (!BoardSessionManager.InBoard || BoardSessionManager.CurrentBoardInfo.Id != m_FirstBoard) return;
                    Console.WriteLine($"[Player] is on the imported board: {BoardSessionManager.CurrentBoardInfo.BoardName}");
                    Boards = false;
                    break;
            }
        }

        static bool OpenBoardPanel()
        {
            if (!ClickBorderButton(SceneBuild.Field<UIContainerContent>(GUIManager.Instance, "_BoardPanel").transform)) return false;
            Console.WriteLine("[Player] clicks: the board panel's button");
            return true;
        }

        /// <summary>
        /// Clicks the border button in the panel's place (a border container's button opens its panel), once the border
        /// shows its buttons.
        /// </summary>
        static bool ClickBorderButton(Transform panel)
        {
            var button = BorderButton(panel);
            button?.OnPointerClick(new PointerEventData(EventSystem.current));
            return button != null;
        }

        /// <summary>The border button shown in the panel's place, if any.</summary>
        static UI_BorderContainerButton BorderButton(Transform panel) => Shown<UI_BorderContainerButton>()
            .FirstOrDefault(b => b.transform.parent.parent == panel.parent.parent && b.transform.GetSiblingIndex() == panel.GetSiblingIndex());

        /// <summary>Types the word into the dialog that asks for it as its confirmation, and presses its accept button.</summary>
        public static void ConfirmTyped(string word)
        {
            var confirm = UnityEngine.Object.FindObjectOfType<SystemMessageConfirmDeleteField>();
            SceneBuild.Field<TMP_InputField>(confirm, "_input").text = word;
            confirm.PressAcceptBtn();
        }

        /// <summary>Types the text into the dialog that asks for one (a name), and presses its accept button.</summary>
        public static void SubmitTyped(string text)
        {
            var dialog = UnityEngine.Object.FindObjectOfType<SystemMessageTextField>();
            SceneBuild.Field<TMP_InputField>(dialog, "_input").text = text;
            dialog.PressAcceptBtn();
        }

        static T[] Shown<T>() where T : Component => UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

        static string Title(UIGmBoardPanelBoardItem row) => SceneBuild.Field<TMP_Text>(row, "_title").text;

        static void PrintRows(UIGmBoardPanelBoardItem[] rows) => Console.WriteLine("[Player] boards panel: " + string.Join(", ",
            rows.Select(r => Title(r) + (SceneBuild.Field<GameObject>(r, "_defaultCheckmark").activeSelf ? " (default)" : ""))));

        /// <summary>The invite panel: opened, a code made and printed once listed, then revoked if asked.</summary>
        void InvitePanel()
        {
            var invites = SceneBuild.Field<Transform>(SceneBuild.Field<UI_BorderContainer>(GUIManager.Instance, "_rightBornerContainer"), "_contentContainer")
                .GetComponentInChildren<UIInviteCodes>(true);
            if (m_Code == null)
            {
                if (!invites.gameObject.activeInHierarchy)
                {
                    if (!ClickBorderButton(invites.transform.parent)) return;
                    Console.WriteLine("[Player] clicks: the invite panel's button, then: generate");
                    invites.GenerateInviteCode();
                    return;
                }
                // The code made is the one the panel copied to the clipboard; older codes may be listed before it.
                m_Code = Shown<UIInviteCodeListItem>().FirstOrDefault(r => SceneBuild.Field<TMP_InputField>(r, "_input").text == GUIUtility.systemCopyBuffer);
                if (m_Code == null) return;
                Console.WriteLine($"[Player] invite code: {SceneBuild.Field<TMP_InputField>(m_Code, "_input").text}");
                if (RevokeInvite)
                {
                    Console.WriteLine("[Player] clicks: revoke");
                    m_Code.Invalidate();
                }
                else Invite = false;
                return;
            }
            if (UnityEngine.Object.FindObjectOfType<UIInviteCodeListItem>() != null || !SceneBuild.Field<GameObject>(invites, "_emptyText").activeSelf) return;
            Console.WriteLine("[Player] the invite panel lists no code");
            Invite = false;
        }

        /// <summary>At the main menu: the first campaign selected, downgraded and upgraded from its info panel.</summary>
        void UpgradeCampaign()
        {
            var info = UnityEngine.Object.FindObjectOfType<CampaignInfoPanel>();
            var states = SceneBuild.Field<GameObject[]>(info, "campaignOwnershipState");
            switch (m_UpgradeStep)
            {
                case 0:
                    if (m_Row == null)
                    {
                        m_Row = UnityEngine.Object.FindObjectOfType<CampaignUIListItem>();
                        return;
                    }
                    Console.WriteLine($"[Player] clicks campaign: {m_Row.GetCampaignData().Alias}");
                    m_Row.Click();
                    m_UpgradeStep++;
                    break;
                case 1:
                    if (!CampaignSessionManager.InCampaign) return;
                    Console.WriteLine("[Player] clicks: downgrade, types \"DOWNGRADE\" and clicks: OK");
                    info.DowngradeSelectedCampaign();
                    ConfirmTyped("DOWNGRADE");
                    m_UpgradeStep++;
                    break;
                case 2:
                    if (!states[1].activeSelf) return;
                    Console.WriteLine("[Player] the campaign info panel shows the campaign as older; clicks: upgrade");
                    info.UpgradeCampaign();
                    m_UpgradeStep++;
                    break;
                case 3:
                    var processing = UnityEngine.Object.FindObjectOfType<ProcessItemsPanel>();
                    string progress = processing == null ? m_Progress
                        : SceneBuild.Field<TMP_Text>(processing, "processingText").text + " " + SceneBuild.Field<TMP_Text>(processing, "itemsProcessedText").text;
                    if (progress != m_Progress) Console.WriteLine("[Player] the upgrade panel shows: " + (m_Progress = progress));
                    if (!states[0].activeSelf) return;
                    Console.WriteLine("[Player] the campaign info panel shows the campaign as current");
                    Upgrade = false;
                    break;
            }
        }
    }
}
