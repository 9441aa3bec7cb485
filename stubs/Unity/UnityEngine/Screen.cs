// Stand-in for UnityEngine.Screen (engine): plain; a 1920x1080 screen, the size the camera stand-in has.
namespace UnityEngine
{
    public sealed class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }
}
