// Stand-in for UnityEngine.ScreenCapture (engine core): screenshots, plain; nothing is drawn, so no picture is taken and no file is written.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename, int superSize)
        {
        }
    }
}
