// Stand-in for Steamworks.SteamAPIWarningMessageHook_t (Steamworks.NET): the warning hook's signature.
using System.Text;

namespace Steamworks
{
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);
}
