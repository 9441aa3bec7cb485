// The Systems scene: what stays for the whole run. Steam, the server connection and the campaign and Photon sessions,
// as singletons of one SingletonHub, in the order they are set up in (ServerScanner reads BackendManager's options).
using Lansarex.TaleSpire.Runtime;
using UnityEngine;

namespace Start
{
    public static class SystemsScene
    {
        public static void Build(string server)
        {
            SceneBuild.Object("SteamManager", null, typeof(SteamManager));
            GameObject hub = SceneBuild.Hub("Systems",
                typeof(DevSettings),
                typeof(UnitySystemManager),
                typeof(BackendManager),
                typeof(BackendSocketClient),
                typeof(ServerScanner),
                typeof(SteamAuth),
                typeof(LocalClient),
                typeof(PhotonConnectionManager),
                typeof(CampaignSessionManager),
                typeof(CampaignUpgrader),
                typeof(PublishedBoardManager),
                typeof(ChatManager));

            var options = ScriptableObject.CreateInstance<BackendOptions>();
            options.UseProduction = false;
            options.Server = server;
            SceneBuild.Get<BackendManager>(hub).Options = options;
        }
    }
}
