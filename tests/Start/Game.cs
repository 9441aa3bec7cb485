using System;
using System.Diagnostics;
using DataModel;
using Start;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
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
        /// once the board's session is Active, the sector at the origin is loaded (a player builds once the board
        /// shows) and the GUI's loading state (at least two seconds) has ended, which on a GM's first visit opens the
        /// tutorial page and the asset browser.</summary>
        public static void JoinNewCampaign(string campaign)
        {
            Program.Boot(Server = GameWorld.FreeServer());
            Player.CreateCampaign = campaign;
            Player.Join = true;
            Until(() => BoardSessionManager.InBoard, "the board's session is Active", 3600);
            BoardMath.BaseBoardZoneCoordToInfo(default, out var subBoard, out var sector, out _);
            Until(() => BoardSyncManager.RemoveLoadedSectorsFromMask(subBoard, BoardMath.MakeSectorMaskForSingleSector(sector)).IsEmpty,
                "the sector at the origin is loaded");
            Until(() => SceneBuild.Field<UIContainerContent>(GUIManager.Instance, "_TutorialPanel").gameObject.activeSelf,
                "the first visit opens the tutorial page");
        }

        /// <summary>Holds a key of the stand-in keyboard (named as in binding paths: "w", "leftCtrl") down, or lets it go.</summary>
        public static void Key(string key, bool down) => InputState.Change((ButtonControl)Keyboard.current[key], down ? 1f : 0f);

        /// <summary>Presses a key and lets it go on the next frame.</summary>
        public static void Press(string key)
        {
            Key(key, true);
            Frames(1);
            Key(key, false);
            Frames(1);
        }

        /// <summary>Presses the left mouse button, or lets it go, for a frame.</summary>
        public static void LeftButton(bool down)
        {
            InputState.Change(Mouse.current.leftButton, down ? 1f : 0f);
            Frames(1);
        }

        /// <summary>A right click at the screen point: the button is held for two frames, then let go for two.</summary>
        public static void RightClickAt(Vector2 screen)
        {
            MoveMouseTo(screen);
            InputState.Change(Mouse.current.rightButton, 1f);
            Frames(2);
            InputState.Change(Mouse.current.rightButton, 0f);
            Frames(2);
        }

        /// <summary>
        /// Moves the mouse until the game's cursor is at the screen point. The game's cursor (MouseManager) follows the
        /// mouse's motion: a frame moves it by the mouse delta times the screen height and twice the frame time.
        /// </summary>
        public static void MoveMouseTo(Vector2 point)
        {
            for (int i = 0; i < 120 && Vector2.Distance(MouseManager.Position, point) > 1f; i++)
            {
                // Half the way a frame, so a longer frame than the last does not overshoot.
                InputState.Change(Mouse.current.delta, (point - MouseManager.Position) / (Screen.height * 4 * Mathf.Max(Time.deltaTime, 1f / 60)));
                Frames(1);
            }
            InputState.Change(Mouse.current.delta, Vector2.zero);
            Frames(1);
            Assert.True(Vector2.Distance(MouseManager.Position, point) <= 2f, "the cursor is at " + point);
        }

        /// <summary>Runs frames, the player acting after each.</summary>
        public static void Frames(int count) => Program.RunFrames(count, Player);

        /// <summary>
        /// Runs frames until the condition holds; fails once the given number have run and four times their time at 60
        /// a second has passed (on a busy machine frames, and the work the game does beside them, are slower).
        /// </summary>
        public static void Until(Func<bool> condition, string what, int maxFrames = 600)
        {
            var clock = Stopwatch.StartNew();
            for (int i = 0; i < maxFrames || clock.Elapsed.TotalSeconds < maxFrames * 4 / 60.0; i++)
            {
                if (condition()) return;
                Frames(1);
                Assert.False(PlayerLoop.QuitRequested, "the game quit while waiting until " + what);
            }
            Assert.Fail("After " + maxFrames + " frames and " + (int)clock.Elapsed.TotalSeconds + " seconds, still not: " + what);
        }
    }
}
