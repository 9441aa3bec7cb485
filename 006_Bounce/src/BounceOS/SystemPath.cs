using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BounceOS
{
    public static class SystemPath
    {
        [DllImport("shlwapi.dll", SetLastError = false, CharSet = CharSet.Auto)]
	  	[return: MarshalAs(UnmanagedType.Bool)]        
		internal static extern bool PathFindOnPath([In, Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder pszFile, IntPtr unused);

        /// <summary>
        /// Returns the path of the given file by searching in the System PATH environment variable. 
        /// </summary>
        public static bool TryFindInWindowsPath(string pszFile, out string fullPath)
        {
            // PathFindOnPath searches for the name already in the buffer and writes the full path
            // back into it, so the buffer starts as the file name with room for 260 characters.
            var sb = new StringBuilder(pszFile, 260);
            var result = PathFindOnPath(sb, IntPtr.Zero);
            // When the file is not found the buffer is ignored and fullPath is null.
            fullPath = result ? sb.ToString() : null;
            return result;
        }
    }
}
