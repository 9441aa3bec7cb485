// Stand-in for UnityEngine.Screen (engine core): the display, 1920 by 1080 at 60 Hz, offering a few common sizes up to
// its own, and the window on it, plain; the window is the display's size until SetResolution changes what it keeps
// (cameras draw at its size).
namespace UnityEngine
{
    public static class Screen
    {
        private static readonly Resolution s_Display = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

        private static Resolution s_Current = s_Display;

        public static int width => s_Current.width;

        public static int height => s_Current.height;

        /// <summary>The display's resolution, whatever the window's size.</summary>
        public static Resolution currentResolution => s_Display;

        /// <summary>The modes the display offers, smallest first, up to its own.</summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            s_Display,
        };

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
