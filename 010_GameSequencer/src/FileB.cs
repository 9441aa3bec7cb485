using System.IO;
using Bounce.IO;

/// <summary>
/// File helpers the sessions use for their sync and fetch folders.
/// </summary>
public static class FileB
{
    /// <summary>
    /// Creates the folder (and its parents) when missing and gives the path back.
    /// </summary>
    public static string EnsureDir(string path) => FileUtilities.EnsureDir(path);

    /// <summary>
    /// Moves the file to the destination, replacing a file already there.
    /// </summary>
    public static void MoveOverwrite(string sourcePath, string destinationPath)
    {
        File.Move(sourcePath, destinationPath, true);
    }
}
