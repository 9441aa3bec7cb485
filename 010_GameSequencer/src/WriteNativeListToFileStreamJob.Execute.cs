using System;
using System.IO;
using Unity.Collections.LowLevel.Unsafe;

public partial struct WriteNativeListToFileStreamJob
{
    /// <summary>
    /// Writes the bytes to a file in the directory named by their MD5, as the caches look them up
    /// (see SectorDownloadManager). Nothing is written when compressing failed. The directory
    /// handle Create allocated is freed here.
    /// </summary>
    public unsafe void Execute()
    {
        string fileDir = (string)_fileDirHandle.Target;
        _fileDirHandle.Free();

        if (_hashResult[0].StatusCode != 0)
            return;

        string path = Path.Combine(fileDir, _hashResult[0].Md5Hash.ToString());
        using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
        {
            stream.Write(new ReadOnlySpan<byte>(_data.GetUnsafeReadOnlyPtr(), _data.Length));
        }
    }
}
