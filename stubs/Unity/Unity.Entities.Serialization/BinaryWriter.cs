// Stand-in for Unity.Entities.Serialization.BinaryWriter (Entities package): real; the interface blob writers write raw bytes through.
using System;

namespace Unity.Entities.Serialization
{
    public unsafe interface BinaryWriter : IDisposable
    {
        void WriteBytes(void* data, int bytes);
    }
}
