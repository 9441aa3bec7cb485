// Stand-in for UnityEngine.Application (engine core): data paths are folders under "run" beside the
// program, created on first use; Quit ends the frame loop; OpenURL opens nothing.
using System;
using System.IO;
using UnityEngine.LowLevel;

namespace UnityEngine
{
    public static class Application
    {
        static string RunFolder(string name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "run", name);
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }

        /// <summary>The game's own data folder (read-only content); in the editor, the open project's Assets folder.</summary>
        public static string dataPath => s_DataPath ?? RunFolder("Data");

        /// <summary>Set by EditorApplication.OpenProject.</summary>
        internal static string s_DataPath;

        /// <summary>Where the game keeps what it saves between runs.</summary>
        public static string persistentDataPath => RunFolder("Persistent");

        /// <summary>The program plays, unless the editor stand-in leaves play mode (EditorApplication.isPlaying).</summary>
        public static bool isPlaying => s_IsPlaying;

        /// <summary>Set by EditorApplication.isPlaying.</summary>
        internal static bool s_IsPlaying = true;

        public static bool isEditor => false;

        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);

        public static void Quit() => PlayerLoop.QuitRequested = true;
    }
}
