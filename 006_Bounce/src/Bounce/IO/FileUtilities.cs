using System;
using System.IO;

namespace Bounce.IO
{
    /// <summary>
    /// File system path helpers.
    /// </summary>
    public static class FileUtilities
    {
        private const string LONG_PATH_PREFIX = @"\\?\";

        /// <summary>
        /// On Windows, gives a rooted path the \\?\ prefix (\\?\UNC\ for a network share) that
        /// lifts the 260 character path limit; a path that has it already is returned as it is.
        /// Other systems have no such limit, so the path is returned unchanged there.
        /// </summary>
        public static string EnsureRootedPathIsLongPath(string path)
        {
            if (!OperatingSystem.IsWindows() || path.StartsWith(LONG_PATH_PREFIX))
                return path;
            if (path.StartsWith(@"\\"))
                return LONG_PATH_PREFIX + @"UNC\" + path.Substring(2);
            return LONG_PATH_PREFIX + path;
        }

        /// <summary>
        /// Creates the folder (and its parents) when missing and gives the path back.
        /// </summary>
        public static string EnsureDir(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
