// Stand-in for Steamworks.SteamApps (Steamworks.NET): the installed build of the app. The game is not installed through Steam here, so the build id is 0.
namespace Steamworks
{
    public static class SteamApps
    {
        public static int GetAppBuildId() => 0;
    }
}
