// Stand-in for UnityEngine.Resolution (engine core): a screen size and refresh rate.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }
}
