// The start: does the engine's part for the game (010) and no more. It registers a builder for each scene the game
// loads (Scenes/*.cs: the objects each scene holds, as the code looks them up), makes the first scene (Startup), and
// runs frames at 60 per second until Application.Quit or --frames N. The engine's log goes to the console; at the
// end it prints the texts on screen. The game reaches its server through BackendOptions.Server; when nothing answers
// there, the server stand-in (stubs/Backend) is started in this process.
//
//   dotnet run --project Start [-- --frames N] [--server http://127.0.0.1:5080] [--create-campaign NAME] [--join]
//       [--redeem-invite CODE] [--make-unique] [--invite] [--place-tile] [--chat TEXT] [--cutscene] [--leave]
//       [--boards] [--revoke-invite] [--upgrade] [--place-creature] [--bookmark NAME] [--window-size WxH]
//       [--atmosphere-block] [--border] [-url LINK]
// (--create-campaign, --join: the player creates a campaign, or joins the first listed, from the main menu; --leave:
// it leaves the board through the exit menu; the others are steps of a second player and of its game master:
// Player.cs; -url, a game link, is read by the game's LocalConnectionManager).
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.LowLevel;
using UnityEngine.SceneManagement;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int frames = -1;
            string server = "http://127.0.0.1:5080";
            var player = new Player();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--join") player.Join = true;
                if (args[i] == "--make-unique") player.MakeUnique = true;
                if (args[i] == "--invite") player.Invite = true;
                if (args[i] == "--place-tile") player.PlaceTile = true;
                if (args[i] == "--cutscene") player.Cutscene = true;
                if (args[i] == "--leave") player.Leave = true;
                if (args[i] == "--boards") player.Boards = true;
                if (args[i] == "--revoke-invite") player.RevokeInvite = player.Invite = true;
                if (args[i] == "--upgrade") player.Upgrade = true;
                if (args[i] == "--place-creature") player.PlaceCreature = true;
                if (args[i] == "--atmosphere-block") player.AtmosphereBlock = true;
                if (args[i] == "--border") player.Border = true;
                if (i == args.Length - 1) break;
                if (args[i] == "--frames") frames = int.Parse(args[i + 1]);
                else if (args[i] == "--server") server = args[i + 1].TrimEnd('/');
                else if (args[i] == "--create-campaign") player.CreateCampaign = args[i + 1];
                else if (args[i] == "--redeem-invite") player.RedeemInvite = args[i + 1];
                else if (args[i] == "--chat") player.Chat = args[i + 1];
                else if (args[i] == "--bookmark") player.Bookmark = args[i + 1];
                else if (args[i] == "--window-size") player.WindowSize = args[i + 1];
            }

            Boot(server);
            RunFrames(frames, player);
            ScreenText.Print();
            // Threads the game leaves running (sockets, watchers) end with the program.
            Environment.Exit(0);
            return 0;
        }

        /// <summary>
        /// The engine's part up to the first frame: the server (the stand-in started here unless one answers), the
        /// builders of the scenes the game loads, the render pipeline, and the first scene, Startup, loaded.
        /// </summary>
        public static void Boot(string server)
        {
            EnsureServer(server);
            // The Photon stand-in's rooms are the room service's, which runs with the server stand-in.
            PhotonNetwork.PhotonServerSettings.ServerAddress = server;

            PlayerLoop.RegisterSceneBuilder("Startup", StartupScene.Build);
            PlayerLoop.RegisterSceneBuilder("Systems", () => SystemsScene.Build(server));
            PlayerLoop.RegisterSceneBuilder("Login", LoginScene.Build);
            PlayerLoop.RegisterSceneBuilder("BuilderScene", BuilderScene.Build);
            PlayerLoop.RegisterSceneBuilder("UI", UiScene.Build);
            ResourcePrefabs.Register();
            PlayerLoop.RegisterPrefabBuilder(SettingsPanel.Path, SettingsPanel.Build);
            PlayerLoop.RegisterRenderPipeline(RenderPipeline.Render);
            SceneManager.LoadScene("Startup", LoadSceneMode.Single);
        }

        /// <summary>Frames at 60 per second, as the engine with vertical sync would run them.</summary>
        public static void RunFrames(int frames, Player player = null)
        {
            const double frameSeconds = 1.0 / 60.0;
            var clock = Stopwatch.StartNew();
            for (int frame = 0; !PlayerLoop.QuitRequested && (frames < 0 || frame < frames); frame++)
            {
                PlayerLoop.RunFrame();
                player?.Act();
                double wait = (frame + 1) * frameSeconds - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        /// <summary>Starts the server stand-in in this process unless a server answers its ping at that address.</summary>
        static void EnsureServer(string server)
        {
            if (Ping(server)) return;
            Task.Run(() => BackendStandIn.Program.Main(new[] { "--url", server + "/" }));
            for (int i = 0; i < 50 && !Ping(server); i++) Thread.Sleep(100);
        }

        static bool Ping(string server)
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(1) };
            try
            {
                return client.GetAsync(server + "/api/ping").Result.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
