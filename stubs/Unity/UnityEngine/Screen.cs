// Stand-in for UnityEngine.Screen (engine core): the window, plain; 1920 by 1080 at 60 Hz until SetResolution changes what it keeps (cameras draw at its size).
namespace UnityEngine
{
    public static class Screen
    {
        private static Resolution s_Current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        public static int width => s_Current.width;

        public static int height => s_Current.height;

        public static Resolution currentResolution => s_Current;

        /// <summary>The one resolution the stand-in screen offers: the current one.</summary>
        public static Resolution[] resolutions => new[] { s_Current };

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate = 0)
        {
            s_Current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate > 0 ? preferredRefreshRate : s_Current.refreshRate };
            fullScreenMode = fullscreenMode;
        }

        public static void SetResolution(int width, int height, bool fullscreen) =>
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }
}
