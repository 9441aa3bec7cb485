// Stand-in for UnityEngine.Time (engine core): frame times kept by UnityEngine.LowLevel.PlayerLoop.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();

        /// <summary>Scaled game time at the start of this frame, in seconds.</summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;
        /// <summary>Game time when the last scene was loaded; the scene loader sets it.</summary>
        internal static float levelLoadTime { get; set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>A frame never advances game time by more than this.</summary>
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        /// <summary>Real seconds since the program started.</summary>
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
    }
}
