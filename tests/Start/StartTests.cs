using System.IO;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// The start (Start/Program.cs) run as its own process, from Startup through the player loop, with the server
    /// stand-in it starts on a free loopback port. Its output is the engine's log and, at the end, the texts on screen.
    /// </summary>
    public class StartTests
    {
        static string Run(int frames, string args, string steamUserId = null)
        {
            string startDll = Path.Combine(GameWorld.StartFolder, "Start.dll");
            Assert.True(File.Exists(startDll), startDll);
            return DotnetRun.Run($"\"{startDll}\" --frames {frames} --server {GameWorld.FreeServer()} {args}", ("STEAM_USER_ID", steamUserId));
        }

        [Fact]
        public void SignsInAndListsTheCampaignCreatedFromTheMainMenu()
        {
            string log = Run(600, "--create-campaign \"Keep of Tests\"");

            Assert.Contains("MainMenu/NameTag: Player", log);
            Assert.Contains("MainMenu/LoggedInPanel/Campaigns/List/CampaignRow(Clone)/Name: Keep of Tests", log);
            Assert.DoesNotContain("[Exception]", log);
        }

        [Fact]
        public void ASteamUserTheServerCannotConfirmIsToldTheLoginFailed()
        {
            // SteamID64 0 is no account of Steam's, so the server refuses the ticket (ResCode 2).
            string log = Run(300, "", "0");

            Assert.Contains("Login failed. Could not authenticate Player. Could not confirm ownership from steam.", log);
            Assert.DoesNotContain("CampaignRow", log);
        }
    }
}
