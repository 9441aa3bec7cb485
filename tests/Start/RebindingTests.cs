using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Start.SceneBuild;
using Object = UnityEngine.Object;

namespace Tests.Start
{
    /// <summary>A key rebound in the settings' key binding panel, as the player rebinds it.</summary>
    public class RebindingTests
    {
        [Fact]
        public void TheKeyThatEndsARebindingDoesNotFireItsActionUntilPressedAgain() { using var world = new GameWorld(); world.Run(typeof(RebindingTests), nameof(Rebind)); }

        static void Rebind()
        {
            File.Delete(GameSettings.KeybindingFilePath);
            Game.JoinNewCampaign("Rebinding");
            var browser = GUIManager.AssetBrowser;
            // The library opens as the GM first joins the campaign; B, its key, shuts it.
            float open = Field<float>(browser, "_browserHeight");
            Game.Until(() => Height(browser) == open, "the library is open");
            Game.Press("b");
            Game.Until(() => Height(browser) == Shut, "B shuts the library");

            // The library's row: clicked, then N, the key it is to be; the settings are applied and closed.
            Object.FindObjectOfType<UI_ToggleSettings>().ToggleSettings();
            var settings = Object.FindObjectOfType<GameSettings>();
            var row = BoardToolTests.Shown<UIKeybinding>().Single(k => k.name == "OpenAssetBrowser");
            row.GetComponent<UIListItemClickEvents>().OnPointerClick(new PointerEventData(EventSystem.current));
            Game.Key("n", true);
            Game.Frames(1);
            Assert.Equal("N", Field<TMPro.TMP_Text>(row, "keyNameText").text);
            settings.ApplyButton();
            Game.Key("n", false);
            // Longer than the library takes to open.
            float then = Time.time;
            Game.Until(() => Time.time > then + 1f, "a second passes", 60000);
            Assert.Equal(Shut, Height(browser));

            // The next press of N opens the library.
            Game.Press("n");
            Game.Until(() => Height(browser) == open, "N opens the library");
            File.Delete(GameSettings.KeybindingFilePath);
        }

        /// <summary>The height the library is drawn at when shut.</summary>
        const float Shut = 60f;

        /// <summary>The height the library is drawn at (it grows as it opens).</summary>
        static float Height(UI_AssetBrowser browser) => Field<float>(browser, "_currentBrowserHeight");
    }
}
