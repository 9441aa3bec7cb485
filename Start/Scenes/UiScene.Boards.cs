// The UI scene's campaign panels (see UiScene.cs): in the board border panel the GM's boards (a row a board with its
// Join, Default and Delete, the expanded row's bookmarks and delete entry, the search rows, New Board and the import
// field) and the campaign's published copies (a category a group, a row a copy with its share link, the publish
// button); in the right border the invite codes (make a code, the list, revoke).
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneBuild;

namespace Start
{
    public static partial class UiScene
    {
        static void CampaignPanels(GUIManager manager)
        {
            Transform board = Field<UIContainerContent>(manager, "_BoardPanel").transform;
            Boards(board);
            PublishedCopies(board);
            Transform right = Field<Transform>(Field<UI_BorderContainer>(manager, "_rightBornerContainer"), "_contentContainer");
            Invites(ContainerContent("InvitePanel", right).transform);
        }

        /// <summary>
        /// The board list (its rows arranged in it), the row prefabs: a board's (title, description, default mark, the
        /// expand icon, its content list of bookmarks and the delete entry), a search hit's and a bookmark's, with their
        /// pools; the empty and loading icons, the search field (its change redraws the list) and the import field.
        /// </summary>
        static void Boards(Transform parent)
        {
            var boards = Add<UIGmBoardsPanel>("Boards", parent);
            Transform t = boards.transform;
            var list = Add<UI_List>("List", t);
            Set(boards, "_boardsList", list);
            Set(boards, "_bookmarkItemPrefab", Prefab<UIBoardPanelBookmarkItem>("BookmarkRow"));
            Set(boards, "_bookmarkItemPool", Pool("BookmarkPool", t));
            Transform pool = Pool("RowPool", t);
            Factory(boards, "_boardItemFactory", Row<UIGmBoardPanelBoardItem>("BoardRow"), list.transform, pool);
            Factory(boards, "_searchItemFactory", Row<UIGmBoardPanelSearchItem>("SearchRow"), list.transform, pool);
            var search = Add<TMP_InputField>("SearchField", t);
            search.onValueChanged.AddListener(boards.SearchFieldUpdated);
            Set(boards, "_searchField", search);
            Fill(boards, 0);
        }

        /// <summary>A board or search row: its content is a list (the bookmarks it shows) and the rest filled.</summary>
        static T Row<T>(string name) where T : Component
        {
            GameObject go = UiObject(name, s_Prefabs);
            Set(go.AddComponent<T>(), "_content", Add<UI_List>("Content", go.transform).transform);
            T row = go.GetComponent<T>();
            Fill(row, 0);
            return row;
        }

        /// <summary>
        /// The published copies: the category prefab (its title, expand icon and content list) and the copy row (title,
        /// publish toggle, delete button, its click events, the share link field), hired into the content list; the count,
        /// the loading and empty marks and the publish button (its tooltip tells a player why it is off).
        /// </summary>
        static void PublishedCopies(Transform parent)
        {
            var copies = Add<UIPublishedCopiesBoard>("PublishedCopies", parent);
            Transform t = copies.transform;
            var list = Add<UI_List>("List", t);
            Set(copies, "contentList", list);
            Transform pool = Pool("Pool", t);
            Factory(copies, "categoryFactory", Row<UI_GenericListCatagory>("CopyCategory"), list.transform, pool);
            Factory(copies, "itemFactory", Prefab<UIPublishedCopyBoardItem>("CopyRow"), list.transform, pool);
            Set(copies, "publishCopyButton", UiObject("PublishCopyButton", t, typeof(Button), typeof(MouseTextOnHover)));
            Fill(copies, 0);
        }

        /// <summary>The invite codes: the generate button, loading and empty marks, the code row (time left, the code) with its pool, and the list it is arranged in.</summary>
        static void Invites(Transform parent)
        {
            var invites = Add<UIInviteCodes>("InviteCodes", parent);
            Transform t = invites.transform;
            var list = Add<UI_List>("List", t);
            Set(invites, "_list", list);
            Set(invites, "_contentParent", list.transform);
            Set(invites, "_poolParent", Pool("Pool", t));
            Set(invites, "_inviteCodeItemPrefab", Prefab<UIInviteCodeListItem>("InviteRow"));
            Fill(invites, 0);
        }
    }
}
