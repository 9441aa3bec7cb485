// The Login scene: signing in through Steam and the main menu with the campaign list. The main menu's display groups
// name the items each view shows; the logged-in view opens the campaign window (standing in for the menu's button),
// and opening the campaign view refreshes the campaign list, as the menu's events are wired in the scene.
using Bounce.Singletons;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.UI;
using static Start.SceneBuild;

namespace Start
{
    /// <summary>
    /// Builds the Login scene's objects in code. Build is the only entry point; the helpers below
    /// only create objects and connect them for it.
    /// </summary>
    public static class LoginScene
    {
        /// <summary>
        /// The order matters here. The campaign panel must exist before its UpdateList can be wired
        /// to the campaign view, and the display items must exist before the groups that list them
        /// are made.
        /// </summary>
        public static void Build()
        {
            GameObject hub = Hub("Login", typeof(LoginSceneSteamSignin), typeof(LoginSceneCampaignJoiner));
            var joiner = Get<LoginSceneCampaignJoiner>(hub);
            Set(joiner, "_launcher", joiner.gameObject.AddComponent<SceneLaunchers>());

            // The campaign row that the list makes its rows from, kept under an inactive root as a prefab.
            GameObject prefabs = Object("Prefabs");
            prefabs.SetActive(false);
            GameObject row = UiObject("CampaignRow", prefabs.transform, typeof(CampaignUIListItem));
            var rowItem = row.GetComponent<CampaignUIListItem>();
            Set(rowItem, "_text", Text("Name", row.transform, ""));
            Set(rowItem, "_arrowImage", UiObject("Arrow", row.transform, typeof(Image)));

            // The main menu.
            GameObject menu = UiObject("MainMenu", null, typeof(Canvas), typeof(CanvasScaler), typeof(UIMainMenu), typeof(PlayableDirector));
            var mainMenu = menu.GetComponent<UIMainMenu>();
            Set(mainMenu, "_loginUsingSteam", true);
            Set(mainMenu, "_txtNameTag", Text("NameTag", menu.transform, ""));
            Set(mainMenu, "_slider", UiObject("Volume", menu.transform, typeof(Slider)).GetComponent<Slider>());
            Set(mainMenu, "_director", menu.GetComponent<PlayableDirector>());

            GameObject panel = UiObject("LoggedInPanel", menu.transform);
            // The logged-in panel starts hidden. UIMainMenu receives it as _loggedInPanel, and the
            // campaign panel is built inside it.
            panel.SetActive(false);
            Set(mainMenu, "_loggedInPanel", panel);
            CampaignPanel campaignPanel = CampaignPanel(panel.transform, rowItem);

            // SteamLogin's handler is UIMainMenuSteam, not GUIDisplayEventCaller, so On is never
            // called on it; only the other two items get their OnOpen wired.
            var steamLogin = Item("SteamLogin", menu.transform, typeof(UIMainMenuSteam));
            var loggedIn = Item("LoggedIn", menu.transform, typeof(GUIDisplayEventCaller));
            On(loggedIn, mainMenu.OpenCampaignWindow);
            var campaignView = Item("CampaignView", menu.transform, typeof(GUIDisplayEventCaller));
            On(campaignView, campaignPanel.UpdateList);

            Set(mainMenu, "_uigroup_steamlogin", Group("SteamLoginGroup", menu.transform, steamLogin));
            Set(mainMenu, "_uigroup_regularlogin", Group("RegularLoginGroup", menu.transform));
            Set(mainMenu, "_uigroup_loggedIn", Group("LoggedInGroup", menu.transform, loggedIn));
            Set(mainMenu, "_uigroup_campaignView", Group("CampaignViewGroup", menu.transform, campaignView));
        }

        /// <summary>
        /// Puts CampaignPanel and HostOrJoin on one object, so GetComponent finds HostOrJoin there
        /// later. It returns the panel so Build can hook the panel's UpdateList to the campaign
        /// view.
        /// </summary>
        static CampaignPanel CampaignPanel(Transform parent, CampaignUIListItem rowPrefab)
        {
            GameObject go = UiObject("Campaigns", parent, typeof(CampaignPanel), typeof(HostOrJoin));
            var campaignPanel = go.GetComponent<CampaignPanel>();

            // The list arranges its rows (its children) itself.
            GameObject list = UiObject("List", go.transform, typeof(UIList), typeof(UI_List));
            // Both UIList fields are filled here: _item with the row prefab from the inactive
            // Prefabs root, and _listArrenger with the UI_List on the same List object.
            Set(list.GetComponent<UIList>(), "_item", rowPrefab);
            Set(list.GetComponent<UIList>(), "_listArrenger", list.GetComponent<UI_List>());
            Set(campaignPanel, "_list", list.GetComponent<UIList>());
            Set(campaignPanel, "_loadingIcon", UiObject("Loading", go.transform, typeof(Image)));
            Set(campaignPanel, "_emptyIcon", UiObject("Empty", go.transform, typeof(Image)));

            // The selected campaign's details: texts, title, and the five marks of the player's role in it.
            var infoPanel = Panel<CampaignInfoPanel>("CampaignInfo", go.transform);
            var ownership = new GameObject[5];
            // The objects are named Ownership0 to Ownership4 in array order, so index i maps to
            // the object named Ownership plus i.
            for (int i = 0; i < ownership.Length; i++) ownership[i] = UiObject("Ownership" + i, infoPanel.transform);
            Set(infoPanel, "campaignOwnershipState", ownership);
            Set(campaignPanel, "campaignInfoPanel", infoPanel);
            Set(campaignPanel, "_campaignInfoTweener", infoPanel.gameObject.AddComponent<RectTransformTweener>());
            // The info tweener is added onto the info panel's own object, while the changelog
            // tweener gets a new ChangeLog object of its own.
            Set(campaignPanel, "_changelogTweener", UiObject("ChangeLog", go.transform, typeof(RectTransformTweener)).GetComponent<RectTransformTweener>());

            var hostOrJoin = go.GetComponent<HostOrJoin>();
            GameObject playButton = UiObject("PlayButton", go.transform, typeof(Button));
            // The play button's label starts as HOST. HostOrJoin is given the label, not the
            // Button.
            Set(hostOrJoin, "_playButtonText", Text("PlayText", playButton.transform, "HOST"));
            Set(hostOrJoin, "_joinIDInput", UiObject("JoinId", go.transform, typeof(TMP_InputField)).GetComponent<TMP_InputField>());
            Set(hostOrJoin, "_campaignPanel", campaignPanel);
            return campaignPanel;
        }

        /// <summary>
        /// Makes a UI object with a TextMeshProUGUI and returns that component with its text
        /// already set.
        /// </summary>
        static TextMeshProUGUI Text(string name, Transform parent, string text)
        {
            var t = UiObject(name, parent, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        /// <summary>
        /// The handler type is added on the same object as the GUIDisplayItem, and On relies on
        /// this to find the GUIDisplayEventCaller.
        /// </summary>
        static GUIDisplayItem Item(string name, Transform parent, System.Type handler) =>
            UiObject(name, parent, typeof(GUIDisplayItem), handler).GetComponent<GUIDisplayItem>();

        static void On(GUIDisplayItem item, UnityAction onOpen)
        {
            // Each call builds a fresh UnityEvent holding only this one listener, for the caller's
            // OnOpen.
            var open = new UnityEvent();
            open.AddListener(onOpen);
            Set(item.GetComponent<GUIDisplayEventCaller>(), "OnOpen", open);
        }

        static GUIDisplayGroups Group(string name, Transform parent, params GUIDisplayItemBase[] items)
        {
            // Uses Object rather than UiObject and copies the params array into a new list, so a
            // call with no items, as for RegularLoginGroup, gives an empty list.
            var group = Object(name, parent, typeof(GUIDisplayGroups)).GetComponent<GUIDisplayGroups>();
            group._displayItem = new List<GUIDisplayItemBase>(items);
            return group;
        }
    }
}
