using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// A game master and a second player on one board: two start programs as child processes on one server stand-in
    /// (a child process too, so the rooms outlive either program). The game master creates a campaign, joins its board,
    /// places a creature and makes it unique, and prints an invite code; the second, signed in as another Steam user,
    /// redeems it and joins the board; once it is there, the game master places a tile and says a line in chat. Once
    /// the second player has seen the tile, the game master's program (which runs until then) ends.
    /// </summary>
    public sealed class TwoPlayerRun
    {
        public readonly string Server, GameMaster, Player;

        public TwoPlayerRun()
        {
            string server = GameWorld.FreeServer();

            using var backend = new Child("Backend.dll", $"--url {server}/");
            Assert.True(backend.WaitFor(new Regex("listening"), 30) != null, backend.Output);
            using var gm = new Child("Start.dll", $"--server {server} --create-campaign \"Two Keep\" --join --make-unique --invite --place-tile --chat \"Roll for initiative\"");
            Match code = gm.WaitFor(new Regex(@"\[Player\] invite code: (\w+)"), 120);
            Assert.True(code != null, gm.Output);
            using var player = new Child("Start.dll", $"--frames 900 --server {server} --redeem-invite {code.Groups[1].Value}",
                ("STEAM_USER_ID", "76561197960265730"), ("STEAM_PERSONA_NAME", "Second"));
            player.WaitFor(new Regex(@"\[Player\] sees 1 tile"), 120);
            GameMaster = gm.Output;
            gm.Dispose();
            Assert.True(player.WaitForExit(180), player.Output);
            (Server, Player) = (backend.Output, player.Output);
        }

        /// <summary>A program of the start's build folder, its output kept as it comes.</summary>
        internal sealed class Child : IDisposable
        {
            readonly Process _process;
            readonly StringBuilder _output = new StringBuilder();
            bool _ended;

            public Child(string dll, string args, params (string name, string value)[] environment)
            {
                var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                    $"\"{Path.Combine(GameWorld.StartFolder, dll)}\" {args}")
                {
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                };
                foreach (var (name, value) in environment) info.Environment[name] = value;
                _process = new Process { StartInfo = info };
                _process.OutputDataReceived += (_, e) => Add(e.Data);
                _process.ErrorDataReceived += (_, e) => Add(e.Data);
                _process.Start();
                _process.BeginOutputReadLine();
                _process.BeginErrorReadLine();
            }

            void Add(string line)
            {
                if (line == null) return;
                lock (_output) _output.AppendLine(line);
            }

            public string Output
            {
                get { lock (_output) return _output.ToString(); }
            }

            public Match WaitFor(Regex line, int seconds)
            {
                for (var clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < seconds && !_process.HasExited; System.Threading.Thread.Sleep(100))
                    if (line.Match(Output) is { Success: true } match) return match;
                return line.Match(Output) is { Success: true } last ? last : null;
            }

            public bool WaitForExit(int seconds)
            {
                if (!_process.WaitForExit(seconds * 1000)) return false;
                _process.WaitForExit();
                return _process.ExitCode == 0;
            }

            public void Dispose()
            {
                if (_ended) return;
                _ended = true;
                if (!_process.HasExited) _process.Kill(true);
                _process.WaitForExit();
                _process.Dispose();
            }
        }
    }

    public class TwoPlayerTests : IClassFixture<TwoPlayerRun>
    {
        readonly TwoPlayerRun _run;

        public TwoPlayerTests(TwoPlayerRun run) => _run = run;

        [Fact]
        public void TheSecondPlayerIsOnTheGameMastersBoardAndSeesItsTileAndChatLine()
        {
            // One room, the game master its master client; the second player gets its board id from the master.
            Assert.Matches(@"\[rooms\] Second joined room \S+ as player 2 \(2 in it, master 1\)", _run.Server);
            Assert.Contains("RPC_RespondToDataModelIdRequest from 1 IsMe=False\nreCode=0 clientId=1", _run.Player.Replace("\r", ""));
            Assert.DoesNotContain("Trying to claim DataModel.Client(0)", _run.Player);
            Assert.Contains("Switching from SettingUp to Active", _run.Player);

            Assert.Contains("[Player] places tile", _run.GameMaster);
            Assert.Contains("[Player] sees 1 tile(s) on the board", _run.Player);
            // On the second player's screen, in its chat.
            Assert.Matches(@"\n   \S.*: .*Roll for initiative", _run.Player);
        }

        [Fact]
        public void WhenTheGameMasterLeavesTheSecondPlayerIsTheMasterClient()
        {
            Assert.Matches(@"\[rooms\] Player \(player 1\) left room", _run.Server);
            Assert.Contains("PhotonCallback: OnPhotonPlayerDisconnected. IsMe=False", _run.Player);
            Assert.Contains("PhotonCallback: OnMasterClientSwitched. IsMe=True", _run.Player);
        }

        [Fact]
        public void ACreatureTheGameMasterMadeUniqueIsListedForTheSecondPlayer()
        {
            Match made = Regex.Match(_run.Server, @"\[ws\] Player: made creature (\S+) .* unique");
            Assert.True(made.Success, _run.Server);
            Assert.Contains("[ws] Second: listed 1 unique creature(s)", _run.Server);
            Assert.Contains("[Player] sees the campaign's unique creatures: " + made.Groups[1].Value, _run.Player);
        }
    }
}
