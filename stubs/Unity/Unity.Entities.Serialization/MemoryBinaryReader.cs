// Stand-in for Unity.Entities.Serialization.MemoryBinaryReader (Entities package): real; reads bytes in order from a block of memory it does not own.
using System;

namespace Unity.Entities.Serialization
{
    public unsafe class MemoryBinaryReader : BinaryReader
    {
        private byte* content;

        public MemoryBinaryReader(byte* content)
        {
            this.content = content;
        }

        public void ReadBytes(void* data, int bytes)
        {
            Buffer.MemoryCopy(content, data, bytes, bytes);
            content += bytes;
        }

        public void Dispose()
        {
        }
    }
}
