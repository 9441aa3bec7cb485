// Stand-in for Steamworks.SteamClient (Steamworks.NET): keeps the warning hook; the local client has no warnings to give.
namespace Steamworks
{
    public static class SteamClient
    {
        internal static SteamAPIWarningMessageHook_t WarningMessageHook;

        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction) => WarningMessageHook = pFunction;
    }
}
