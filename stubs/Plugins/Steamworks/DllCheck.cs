// Stand-in for Steamworks.DllCheck (Steamworks.NET): the native library version check; there is no native library here, so it passes.
namespace Steamworks
{
    public static class DllCheck
    {
        public static bool Test() => true;
    }
}
