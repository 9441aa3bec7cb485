// The Systems scene: what stays for the whole run. Steam, the file watcher and the localization, the server connection,
// the campaign and Photon sessions, the campaign and board upgraders, as singletons of one SingletonHub, in the order
// they are set up in (ServerScanner reads BackendManager's options; LanguageManager watches its folder through
// FileWatchManager); the controller manager (the key bindings; a double click moves the camera to the tile, prop or
// board mat under the mouse); the system message dialogs (SystemMessage finds its instance in the loaded scenes before
// it looks for its prefab), the on-screen messages (their list holds the items alone, the free ones wait in a root of
// their own) and the item with the tweener it gets, and the loading overlay.
using JalreLor;
using Lansarex.TaleSpire.Runtime;
using UnityEngine;
using UnityEngine.UI;
using static Start.SceneBuild;

namespace Start
{
    public static class SystemsScene
    {
        public static void Build(string server)
        {
            SceneBuild.Object("SteamManager", null, typeof(SteamManager));
            GameObject hub = SceneBuild.Hub("Systems",
                typeof(DevSettings),
                typeof(FileWatchManager),
                typeof(LanguageManager),
                typeof(UnitySystemManager),
                typeof(BackendManager),
                typeof(BackendSocketClient),
                typeof(ServerScanner),
                typeof(SteamAuth),
                typeof(LocalClient),
                typeof(PhotonConnectionManager),
                typeof(CampaignSessionManager),
                typeof(CampaignUpgrader),
                typeof(BoardUpgrader),
                typeof(PublishedBoardManager),
                typeof(ChatManager),
                typeof(LocalConnectionManager));

            var options = ScriptableObject.CreateInstance<BackendOptions>();
            options.UseProduction = false;
            options.Server = server;
            SceneBuild.Get<BackendManager>(hub).Options = options;

            Set(SceneBuild.Object("ControllerManager", null, typeof(ControllerManager)).GetComponent<ControllerManager>(),
                "_moveToMask", Query("Tile", "Props", "Board Mat"));

            SystemMessages();
            CampaignUpgradePanel.Build(hub);
            // The loading overlay that scene changes run behind (it is looked for, not made, when a load starts).
            Panel<LoadingOverlayManager>("LoadingOverlay", null);
        }

        static void SystemMessages()
        {
            GameObject go = UiObject("SystemMessage", null, typeof(Canvas), typeof(CanvasScaler), typeof(SystemMessage));
            var messages = go.GetComponent<SystemMessage>();
            Set(messages, "_stopAllInputObject", UiObject("StopAllInput", go.transform));
            Set(messages, "_normalMessage", Dialog<SystemMessageNormal>(messages));
            Set(messages, "_textFieldMessage", Dialog<SystemMessageTextField>(messages));
            Set(messages, "_confirmDeleteField", Dialog<SystemMessageConfirmDeleteField>(messages));
            Set(messages, "_pendingMessage", Dialog<SystemMessagePending>(messages));
            var onScreen = Panel<OnScreenMessage>("OnScreenMessage", go.transform, 2);
            Set(messages, "_onscreenMessage", onScreen);
            Field<GUIOnScreenMessageItem>(onScreen, "_prefab").gameObject.AddComponent<RectTransformTweener>();
            // The free items wait out of the system messages, so one made while photo mode hides these wakes (and takes
            // its tweener) at once.
            Field<Transform>(onScreen, "_poolParent").SetParent(null, false);
            // The list holds the messages alone (the oldest is its first child); the object it resizes is beside it.
            Field<Transform>(Field<UI_List>(onScreen, "_parentList"), "resizeParent").SetParent(onScreen.transform, false);
        }

        /// <summary>A dialog panel, hidden until a message opens it.</summary>
        static T Dialog<T>(SystemMessage messages) where T : SystemMessagePanel
        {
            T panel = Panel<T>(typeof(T).Name, messages.transform);
            Set(panel, "_systemMessage", messages);
            panel.gameObject.SetActive(false);
            return panel;
        }
    }
}
