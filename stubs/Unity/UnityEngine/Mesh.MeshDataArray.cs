// Stand-in for UnityEngine.Mesh.MeshDataArray (engine): real; the data of one or more meshes, owned (writable) or borrowed from a mesh (read-only).
using System;

namespace UnityEngine
{
    public sealed partial class Mesh
    {
        public struct MeshDataArray : IDisposable
        {
            // Shared by every copy, so a disposed entry reads as null in all of them.
            internal Buffers[] m_Buffers;
            private bool m_Owned;

            internal MeshDataArray(Buffers[] buffers, bool owned)
            {
                m_Buffers = buffers;
                m_Owned = owned;
            }

            public int Length => m_Buffers.Length;

            public MeshData this[int index] => new MeshData(m_Buffers[index]);

            public void Dispose()
            {
                if (m_Buffers == null)
                    return;
                if (m_Owned)
                {
                    for (var i = 0; i < m_Buffers.Length; i++)
                    {
                        m_Buffers[i]?.Free();
                        m_Buffers[i] = null;
                    }
                }
                m_Buffers = null;
            }
        }
    }
}
