using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Tests010
{
    [Collection("010_GameSequencer")]
    public class GameSettingsTests
    {
        /// <summary>
        /// GameSettings reads its file once per run (at the first setting asked for) and keeps what it
        /// read; a new run starts without it.
        /// </summary>
        private static void StartNewRun() =>
            typeof(GameSettings).GetField("_mostRecentDataFromFile", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        [Fact]
        public void DisplayAndVolumeSavedAreAppliedFromTheFileAtStart()
        {
            File.Delete(GameSettings.SettingFilePath);
            var (width, height, mode, vSync, volume) = (Screen.width, Screen.height, Screen.fullScreenMode, QualitySettings.vSyncCount, AudioManager.MasterVolume);
            try
            {
                // The settings panel, as its Apply button saves: not yet shown, so it has read nothing.
                var go = new GameObject("Settings");
                go.SetActive(false);
                var settings = go.AddComponent<GameSettings>();
                // A setting of the settings screen's own is saved with the others.
                GameSettings.CustomCollection.GetSetting("ShowNames", 1, null);
                settings.ApplyData(new GameSettings.Data { WindowMode = 1, Screen_Width = 1600, Screen_Height = 900, Screen_Refresh = 60, VSync = 0, MasterVolume = 0.3f }, true);
                Assert.True(File.Exists(GameSettings.SettingFilePath));

                // Another run starts with other values; the start path applies the saved ones.
                Screen.SetResolution(800, 600, FullScreenMode.FullScreenWindow);
                QualitySettings.vSyncCount = 1;
                AudioManager.MasterVolume = 1f;
                StartNewRun();
                GameSettings.ApplySettingsFromFile();

                Assert.Equal(1600, Screen.width);
                Assert.Equal(900, Screen.height);
                Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
                Assert.Equal(0, QualitySettings.vSyncCount);
                Assert.Equal(0.3f, AudioManager.MasterVolume);

                // A setting no file holds starts at its default and is kept from then on.
                Assert.Equal(4, GameSettings.CustomCollection.GetSetting("TestSetting", 4, null));
                Assert.Equal(4, GameSettings.CustomCollection.GetSettingPair("TestSetting").Value);
            }
            finally
            {
                Screen.SetResolution(width, height, mode);
                QualitySettings.vSyncCount = vSync;
                AudioManager.MasterVolume = volume;
            }
        }
    }
}
