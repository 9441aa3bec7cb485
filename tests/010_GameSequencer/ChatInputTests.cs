using System;
using System.Linq;
using System.Text;
using Lansarex.TaleSpire.Runtime;
using Start;
using Tests.GameSequencer010;
using Tests.Start;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.LowLevel;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests010
{
    /// <summary>
    /// The chat typed at the board with the stand-in keyboard: Enter opens the chat field, and the line typed in it is
    /// sent to the server on the next Enter.
    /// </summary>
    public class ChatInputTests
    {
        [Fact]
        public void EnterOpensTheChatAndTheNextEnterSendsTheLine()
        {
            using var world = new GameWorld();
            world.Run(typeof(ChatInputTests), nameof(Chat));
        }

        /// <summary>
        /// In a world of its own, the start's Systems, BuilderScene and UI scenes without signing in (signing in to a
        /// server that is not production opens the dialog whose OK quits, and Enter would press it) and the start's
        /// prefabs (the chat tool among the board tools), with the GUI's chat field added; the server is a socket of
        /// this machine that keeps what it is sent, connected once the line is typed.
        /// </summary>
        static void Chat()
        {
            using var server = new BackendSocketClientTests.LoopbackServer();
            PlayerLoop.RegisterSceneBuilder("Systems", () => SystemsScene.Build(server.Url));
            PlayerLoop.RegisterSceneBuilder("BuilderScene", BuilderScene.Build);
            PlayerLoop.RegisterSceneBuilder("UI", UiScene.Build);
            ResourcePrefabs.Register();
            SceneManager.LoadScene("Systems", LoadSceneMode.Single);
            SceneManager.LoadScene("BuilderScene", LoadSceneMode.Additive);
            SceneManager.LoadScene("UI", LoadSceneMode.Additive);
            Game.Frames(30);
            SceneBuild.Set(GUIManager.Instance, "chatInput", SceneBuild.Panel<UIChatInputField>("ChatInput", GUIManager.Instance.transform));

            // Enter opens the chat; the release of that press does not send the empty field.
            Tap(Keyboard.current["enter"]);
            Game.Frames(10);
            Assert.IsType<ChatInputBoardTool>(BoardToolManager.CurrentTool);
            Assert.True(GUIManager.Instance.ChatInput.IsOpen);

            GUIManager.Instance.ChatInput.Input.text = "Roll for initiative";
            Tap(Keyboard.current["enter"]);
            Game.Frames(2);
            Assert.False(GUIManager.Instance.ChatInput.IsOpen);

            BackendManager.SessionId = new Bounce.Unmanaged.NGuid("5e551011-0000-4000-8000-000000000002");
            BackendSocketClient.RequestSwitchServer(server.Url, null);
            byte[] line = Encoding.UTF8.GetBytes("Roll for initiative");
            Game.Until(() => server.Received.Any(frame => frame.AsSpan().IndexOf(line) >= 0), "the server has the chat line");
        }

        /// <summary>A key pressed and released, a frame apart.</summary>
        static void Tap(InputControl key)
        {
            InputState.Change((ButtonControl)key, 1f);
            Game.Frames(1);
            InputState.Change((ButtonControl)key, 0f);
        }
    }
}
