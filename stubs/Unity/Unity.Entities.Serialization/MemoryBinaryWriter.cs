// Stand-in for Unity.Entities.Serialization.MemoryBinaryWriter (Entities package): real; appends bytes to a growing block of native memory, freed on Dispose.
using System;
using System.Runtime.InteropServices;

namespace Unity.Entities.Serialization
{
    public unsafe class MemoryBinaryWriter : BinaryWriter
    {
        private byte* data;
        private int capacity;
        private int length;

        public byte* Data => data;

        public int Length => length;

        public void WriteBytes(void* bytes, int count)
        {
            if (length + count > capacity)
            {
                capacity = Math.Max(length + count, Math.Max(capacity * 2, 256));
                data = (byte*)NativeMemory.Realloc(data, (nuint)capacity);
            }
            Buffer.MemoryCopy(bytes, data + length, count, count);
            length += count;
        }

        public void Dispose()
        {
            NativeMemory.Free(data);
            data = null;
            capacity = 0;
            length = 0;
        }
    }
}
