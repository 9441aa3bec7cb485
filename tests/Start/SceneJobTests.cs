using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text.RegularExpressions;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Start.SceneBuild;
using static Tests.Start.TwoPlayerRun;
using Object = UnityEngine.Object;

namespace Tests.Start
{
    /// <summary>
    /// The builder, UI and systems scenes' jobs: the atmosphere panel's dropdowns (in a <see cref="GameWorld"/>), a
    /// second player following the GM into a cutscene whose shot the GM focuses in the shot panel, and a game link
    /// handed to a running program (start programs as child processes on a server stand-in of their own).
    /// </summary>
    public class SceneJobTests
    {
        [Fact]
        public void TheMusicPickedInTheAtmospherePanelPlaysAndASecondSkyPickedIsSent() { using var world = new GameWorld(); world.Run(typeof(SceneJobTests), nameof(AtmosphereChoices)); }

        static void AtmosphereChoices()
        {
            Game.JoinNewCampaign("Atmosphere Choices");
            // The left border's first button opens the atmosphere panel.
            Object.FindObjectsOfType(typeof(UI_BorderContainerButton)).Cast<UI_BorderContainerButton>()
                .First(b => b.transform.parent.parent.name == "LeftBorder" && b.transform.GetSiblingIndex() == 0).OnPointerClick(new PointerEventData(EventSystem.current));
            UIAtmosphereSettings panel = null;
            Game.Until(() => (panel = Object.FindObjectOfType<UIAtmosphereSettings>()) != null, "the atmosphere panel is open");

            var music = Field<TMP_Dropdown>(Field<UI_MusicSelectionDropdown>(panel, "_musicDropDown"), "_dropdown");
            Assert.True(music.options.Count > 1, "the content's music is listed");
            music.value = 1;
            Game.Until(() => AtmosphereManager.Instance.CurrentMusic != null, "the picked track plays");
            Assert.Equal(music.options[1].text, AtmosphereManager.Instance.CurrentMusic._data.Value.Name.ToString());

            var sky = Field<TMP_Dropdown>(Field<UI_AtmosphereSkyDropdown>(panel, "_skyCycleDropdown"), "_dropdown");
            Assert.Equal(new[] { "Default", "Overcast" }, sky.options.Select(o => o.text));
            sky.value = 1;
            var overcast = AtmosphereManager.DayCycleDatabase.GetAtIndex(1).nGUID;
            Game.Until(() => Player.BoardAtmosphere().dayCycle == overcast, "the board's atmosphere has the second sky");
        }

        [Fact]
        public void ASecondPlayerFollowsTheGmIntoACutsceneAndTheShotAddedInTheShotPanelIsFocused()
        {
            string server = GameWorld.FreeServer();
            using var backend = new Child("Backend.dll", $"--url {server}/");
            Assert.True(backend.WaitFor(new Regex("listening"), 30) != null, backend.Output);
            using var gm = new Child("Start.dll", $"--server {server} --create-campaign \"Shot Keep\" --join --invite --cutscene");
            Match code = gm.WaitFor(new Regex(@"\[Player\] invite code: (\w+)"), 120);
            Assert.True(code != null, gm.Output);
            using var player = new Child("Start.dll", $"--server {server} --redeem-invite {code.Groups[1].Value}",
                ("STEAM_USER_ID", "76561197960265730"), ("STEAM_PERSONA_NAME", "Second"));
            Match shot = gm.WaitFor(new Regex(@"\[Player\] clicks shot (\S+)"), 180);
            Assert.True(shot != null, gm.Output + player.Output);
            Assert.True(player.WaitFor(new Regex(@"\[Player\] sees the cutscene focus on shot " + shot.Groups[1].Value), 60) != null, player.Output);

            Assert.Contains("[Player] sees play mode Cutscene", player.Output);
            // The player's camera is no longer its own: it shows the GM's shot.
            Assert.Contains($"[Player] sees the cutscene focus on shot {shot.Groups[1].Value}, the camera in PLAYER_CONTROL_LIMITED", player.Output);
            Assert.DoesNotContain("not currently the party-gm", gm.Output);
        }

        [Fact]
        public void ADiceLinkReachesTheRunningGameOnItsCommandLineAndThroughItsPipe()
        {
            string server = GameWorld.FreeServer();
            using var game = new Child("Start.dll", $"--frames 1200 --server {server} --create-campaign Links --join -url talespire://dice/2d6");
            Assert.True(game.WaitFor(new Regex("Switching from SettingUp to Active"), 120) != null, game.Output);
            // Read at the main menu, once signed in: a dice link rolls on a board alone, so this one is let go.
            Assert.Contains("# Launched with -url=talespire://dice/2d6", game.Output);

            using (var pipe = new NamedPipeClientStream(".", "com.lansarex.talespire.lcm_pipe", PipeDirection.Out))
            {
                pipe.Connect(5000);
                new StreamWriter(pipe) { AutoFlush = true }.WriteLine("talespire://dice/Attack:1d20+3");
            }
            Assert.True(game.WaitForExit(120), game.Output);
            // The link's dice in the dice tray, ready to roll.
            Assert.Contains("GUI/DiceTray/UrlTray/UrlDie(Clone)/_sidesText: d20", game.Output);
            Assert.Contains("GUI/DiceTray/UrlTray/Total(Clone): 3", game.Output);
        }
    }
}
