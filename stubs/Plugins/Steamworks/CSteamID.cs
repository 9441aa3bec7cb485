// Stand-in for Steamworks.CSteamID (Steamworks.NET): a SteamID64.
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong ulSteamID) => m_SteamID = ulSteamID;

        public override string ToString() => m_SteamID.ToString();
    }
}
