// Stand-in for UnityEngine.SystemInfo (engine): what the graphics device supports; plain values of a desktop device.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static int supportedRandomWriteTargetCount => 8;
    }
}
