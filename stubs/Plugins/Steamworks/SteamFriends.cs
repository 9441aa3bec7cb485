// Stand-in for Steamworks.SteamFriends (Steamworks.NET): the local user's persona name, the setting STEAM_PERSONA_NAME (environment), "Player" if unset.
using System;

namespace Steamworks
{
    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            string name = Environment.GetEnvironmentVariable("STEAM_PERSONA_NAME");
            return string.IsNullOrEmpty(name) ? "Player" : name;
        }
    }
}
