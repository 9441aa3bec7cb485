using System;
using System.Net;
using System.Net.Sockets;
using Start;
using UnityEngine.LowLevel;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// In a <see cref="GameWorld"/>: the game as the start runs it (Start/Program.cs: the scene builders, the server
    /// stand-in on a free loopback port, Startup loaded, frames at 60 a second) and the start's player acting between
    /// frames.
    /// </summary>
    public static class Game
    {
        public static readonly Player Player = new Player();
        public static string Server;

        /// <summary>Boots the game, signs in and, from the main menu, creates a campaign and joins its board; returns
        /// once the board's session is Active.</summary>
        public static void JoinNewCampaign(string campaign)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Server = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Program.Boot(Server);
            Player.CreateCampaign = campaign;
            Player.Join = true;
            Until(() => BoardSessionManager.InBoard, "the board's session is Active", 3600);
        }

        /// <summary>Runs frames, the player acting after each.</summary>
        public static void Frames(int count) => Program.RunFrames(count, Player);

        /// <summary>Runs frames until the condition holds; fails after the given number.</summary>
        public static void Until(Func<bool> condition, string what, int maxFrames = 600)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return;
                Frames(1);
                Assert.False(PlayerLoop.QuitRequested, "the game quit while waiting until " + what);
            }
            Assert.Fail("After " + maxFrames + " frames, still not: " + what);
        }
    }
}
