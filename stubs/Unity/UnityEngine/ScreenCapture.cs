// Stand-in for UnityEngine.ScreenCapture (engine core): screenshots. Nothing is drawn, so the file written is a
// blank PNG of the screen's size times the scale (a relative path is taken from the current folder).
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize)
        {
            int scale = System.Math.Max(1, superSize);
            System.IO.File.WriteAllBytes(filename, Png.Encode(Screen.width * scale, Screen.height * scale, null));
        }
    }
}
