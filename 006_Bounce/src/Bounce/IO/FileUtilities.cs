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
        /// Characters that no file name may hold on Windows, macOS or Linux: the Windows set
        /// (&lt; &gt; : " / \ | ? *) and the control characters, which include the NUL that the
        /// other two forbid.
        /// </summary>
        private static readonly char[] INVALID_FILE_NAME_CHARS_ON_WIN_MAC_LINUX =
            "<>:\"/\\|?*\0\u0001\u0002\u0003\u0004\u0005\u0006\u0007\b\t\n\u000b\f\r\u000e\u000f\u0010\u0011\u0012\u0013\u0014\u0015\u0016\u0017\u0018\u0019\u001a\u001b\u001c\u001d\u001e\u001f".ToCharArray();

        public static bool StringContainsInvalidCharsForFileNameOnWinMacLinux(string name) =>
            name.IndexOfAny(INVALID_FILE_NAME_CHARS_ON_WIN_MAC_LINUX) != -1;

        /// <summary>
        /// Creates the folder (and its parents) when missing and gives the path back.
        /// </summary>
        public static string EnsureDir(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Deletes the folder with everything in it; a folder that is not there is left so.
        /// </summary>
        public static void DeleteDirectoryRecursively(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        public enum GetTempDirResult
        {
            Success,
            DeviceError,
            CheckCancelled,
            ErrorLimitExceeded,
            ErrorEmptyMaskFilename,
        }

        private const int TEMP_DIR_ATTEMPTS = 16;

        /// <summary>
        /// Makes a new, empty folder with a random name in the system's temp folder. Gives up with
        /// ErrorLimitExceeded when TEMP_DIR_ATTEMPTS names in a row are taken, and with DeviceError
        /// when the folder cannot be made.
        /// </summary>
        public static GetTempDirResult TryGetTempDir(out string path)
        {
            for (int i = 0; i < TEMP_DIR_ATTEMPTS; i++)
            {
                path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                if (Directory.Exists(path) || File.Exists(path))
                    continue;
                try
                {
                    Directory.CreateDirectory(path);
                    return GetTempDirResult.Success;
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    path = null;
                    return GetTempDirResult.DeviceError;
                }
            }
            path = null;
            return GetTempDirResult.ErrorLimitExceeded;
        }

        /// <summary>
        /// Copies the files of src into dst, making dst when missing; recursive takes the
        /// sub-folders too, and overwrite replaces files that dst has already.
        /// </summary>
        public static void CopyDirectory(string src, string dst, bool recursive, bool overwrite)
        {
            Directory.CreateDirectory(dst);
            foreach (string file in Directory.GetFiles(src))
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)), overwrite);
            if (recursive)
                foreach (string dir in Directory.GetDirectories(src))
                    CopyDirectory(dir, Path.Combine(dst, Path.GetFileName(dir)), true, overwrite);
        }
    }
}
