// Stand-in for Unity.IO.LowLevel.Unsafe.AsyncReadManager (engine async file IO): really reads the file, at once, into each command's buffer.
using System;
using System.IO;

namespace Unity.IO.LowLevel.Unsafe
{
    public static unsafe class AsyncReadManager
    {
        /// <summary>The handle comes back finished: Complete, or Failed when the file cannot be read or is too short.</summary>
        public static ReadHandle Read(string filename, ReadCommand* readCmds, uint readCmdCount)
        {
            try
            {
                using var file = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read);
                for (uint i = 0; i < readCmdCount; i++)
                {
                    file.Position = readCmds[i].Offset;
                    var dst = new Span<byte>(readCmds[i].Buffer, checked((int)readCmds[i].Size));
                    while (dst.Length > 0)
                    {
                        int n = file.Read(dst);
                        if (n == 0) return new ReadHandle { Status = ReadStatus.Failed };
                        dst = dst.Slice(n);
                    }
                }
                return new ReadHandle { Status = ReadStatus.Complete };
            }
            catch (IOException)
            {
                return new ReadHandle { Status = ReadStatus.Failed };
            }
            catch (UnauthorizedAccessException)
            {
                return new ReadHandle { Status = ReadStatus.Failed };
            }
        }
    }
}
