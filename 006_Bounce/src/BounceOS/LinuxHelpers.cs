/*
 * Detects Wine by calling the wine_get_version export from ntdll.dll.
 */
using System;
using System.Runtime.InteropServices;

namespace BounceOS
{
    public static class LinuxHelpers
    {
        [DllImport("ntdll.dll")]
        internal static extern string wine_get_version();

        public static bool TryGetWineVersion(out string version)
        {
            // A missing DLL or export throws, and that is reported as false.
            try
            {
                version = wine_get_version();
                return true;
            }
            catch (Exception)
            {
                version = null;
                return false;
            }
        }
    }
}
