// The window's size (see Player.cs), when the command line asks for it (--window-size WxH): on the board, the player
// clicks the settings button, prints the sizes the resolution list offers, picks the one asked for and clicks Apply (one
// the list doesn't offer: it prints that, and changes nothing); once the display settings prompt shows, it clicks Keep,
// then prints the window's size and the one the settings file holds.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Start
{
    public sealed partial class Player
    {
        public string WindowSize;
        int m_WindowSizeStep;

        /// <summary>The settings button, the size picked in the resolution list, Apply, then the prompt's Keep once it shows.</summary>
        void ChangeWindowSize()
        {
            var settings = UnityEngine.Object.FindObjectOfType<GameSettings>();
            switch (m_WindowSizeStep)
            {
                case 0:
                    UnityEngine.Object.FindObjectOfType<UI_ToggleSettings>().ToggleSettings();
                    break;
                case 1:
                    var list = SceneBuild.Field<TMP_Dropdown>(settings, "_resolutionDropDown");
                    string size = WindowSize.Replace("x", " x ");
                    string offered = $"[Player] opens the settings, sizes offered: {string.Join(", ", list.options.Select(o => o.text))}";
                    int index = list.options.FindIndex(o => o.text == size);
                    if (index < 0)
                    {
                        // A size the list doesn't offer: nothing is picked or applied, and the step ends here.
                        Console.WriteLine($"{offered}; {size} is not among them");
                        WindowSize = null;
                        return;
                    }
                    Console.WriteLine($"{offered}; picks {size}, clicks: Apply");
                    list.value = index;
                    settings.ApplyButton();
                    break;
                case 2:
                    // The display settings prompt (never the release settings message, whose OK quits); with the size the
                    // window has, Apply keeps it at once and closes the panel.
                    var prompt = Shown<SystemMessageNormal>().FirstOrDefault(m => SceneBuild.Field<TextMeshProUGUI>(m, "_titleLabel").text == "Apply Display Settings");
                    if (prompt == null && settings != null) return;
                    if (prompt != null) Console.WriteLine($"[Player] sees \"Apply Display Settings\", clicks: {SceneBuild.Field<TextMeshProUGUI>(prompt, "_acceptText").text}");
                    prompt?.PressAcceptBtn();
                    var file = JsonUtility.FromJson<GameSettings.Data>(File.ReadAllText(GameSettings.SettingFilePath));
                    Console.WriteLine($"[Player] sees the window at {Screen.width} x {Screen.height}, the settings file holds {file.Screen_Width} x {file.Screen_Height}");
                    WindowSize = null;
                    break;
            }
            m_WindowSizeStep++;
        }
    }
}
