// Stand-in for UnityEngine.ComputeShader (engine rendering): plain; keeps the buffers bound to each
// kernel by property id and runs nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeShader : Object
    {
        readonly Dictionary<(int, int), ComputeBuffer> m_Buffers = new Dictionary<(int, int), ComputeBuffer>();

        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer)
        {
            m_Buffers[(kernelIndex, nameID)] = buffer;
        }
    }
}
