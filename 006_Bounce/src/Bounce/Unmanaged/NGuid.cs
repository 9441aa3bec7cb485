using System;
using System.Runtime.InteropServices;
using Unity.Mathematics;

namespace Bounce.Unmanaged
{
    /// <summary>
    /// A 16-byte unmanaged guid. The text form is the usual 8-4-4-4-12 hex layout of the same 16
    /// bytes, so ToString and TryParse round-trip.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct NGuid
    {
        public uint4 Data;

        public NGuid(uint4 data)
        {
            Data = data;
        }

        public override string ToString()
        {
            Span<byte> bytes = stackalloc byte[16];
            MemoryMarshal.Write(bytes, in Data);
            return new Guid(bytes).ToString("D");
        }

        /// <summary>
        /// Null or text that is not a guid gives false and a default NGuid.
        /// </summary>
        public static bool TryParse(string str, out NGuid result)
        {
            if (!Guid.TryParse(str, out var guid))
            {
                result = default;
                return false;
            }
            Span<byte> bytes = stackalloc byte[16];
            guid.TryWriteBytes(bytes);
            result = new NGuid(MemoryMarshal.Read<uint4>(bytes));
            return true;
        }
    }
}
