// Stand-in for Unity.Entities.Serialization.BinaryReader (Entities package): real; the interface blob readers read raw bytes through.
using System;

namespace Unity.Entities.Serialization
{
    public unsafe interface BinaryReader : IDisposable
    {
        void ReadBytes(void* data, int bytes);
    }
}
