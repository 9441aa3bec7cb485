// Stand-in for UnityEngine.ComputeShader (engine rendering): plain; keeps the buffers bound to each
// kernel by property id, numbers kernels by name, takes other parameters without keeping them and runs nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeShader : Object
    {
        readonly Dictionary<(int, int), ComputeBuffer> m_Buffers = new Dictionary<(int, int), ComputeBuffer>();

        readonly Dictionary<string, int> m_Kernels = new Dictionary<string, int>();

        /// <summary>Each kernel name gets its own index on this shader, the same one each time.</summary>
        public int FindKernel(string name)
        {
            if (!m_Kernels.TryGetValue(name, out int index))
            {
                index = m_Kernels.Count;
                m_Kernels[name] = index;
            }
            return index;
        }

        public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer)
        {
            m_Buffers[(kernelIndex, nameID)] = buffer;
        }

        public void SetTexture(int kernelIndex, int nameID, Texture texture) { }

        public void SetVector(int nameID, Vector4 val) { }

        public void SetInt(int nameID, int val) { }

        public void SetMatrix(int nameID, Matrix4x4 val) { }

        /// <summary>Runs nothing (no GPU).</summary>
        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ) { }
    }
}
