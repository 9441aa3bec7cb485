// Stand-in for UnityEngine.Mesh.MeshData (engine): real; reads and writes one mesh's vertex streams, index buffer and sub-meshes in place.
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine.Rendering;
using Unsafe = System.Runtime.CompilerServices.Unsafe;

namespace UnityEngine
{
    public sealed partial class Mesh
    {
        public unsafe struct MeshData
        {
            private readonly Buffers m_Buffers;

            internal MeshData(Buffers buffers)
            {
                m_Buffers = buffers;
            }

            public int vertexCount => m_Buffers.VertexCount;

            public int subMeshCount
            {
                get => m_Buffers.SubMeshes.Count;
                set
                {
                    var list = m_Buffers.SubMeshes;
                    if (value < list.Count)
                        list.RemoveRange(value, list.Count - value);
                    while (list.Count < value)
                        list.Add(new SubMeshDescriptor(0, 0));
                }
            }

            public bool HasVertexAttribute(VertexAttribute attr) => m_Buffers.IndexOf(attr) >= 0;

            /// <summary>
            /// -1 when the mesh has no such attribute.
            /// </summary>
            public int GetVertexAttributeStream(VertexAttribute attr)
            {
                var i = m_Buffers.IndexOf(attr);
                return i < 0 ? -1 : m_Buffers.Layout[i].stream;
            }

            public VertexAttributeFormat GetVertexAttributeFormat(VertexAttribute attr)
            {
                var i = m_Buffers.IndexOf(attr);
                return i < 0 ? default : m_Buffers.Layout[i].format;
            }

            /// <summary>
            /// 0 when the mesh has no such attribute.
            /// </summary>
            public int GetVertexAttributeDimension(VertexAttribute attr)
            {
                var i = m_Buffers.IndexOf(attr);
                return i < 0 ? 0 : m_Buffers.Layout[i].dimension;
            }

            public void SetVertexBufferParams(int vertexCount, NativeArray<VertexAttributeDescriptor> attributes)
            {
                var layout = new VertexAttributeDescriptor[attributes.Length];
                for (var i = 0; i < layout.Length; i++)
                {
                    layout[i] = attributes[i];
                }
                m_Buffers.SetVertexLayout(vertexCount, layout);
            }

            public void SetIndexBufferParams(int indexCount, IndexFormat format)
            {
                m_Buffers.SetIndexLayout(indexCount, format);
            }

            /// <summary>
            /// Aliases the stream's memory: the whole stream, every vertex at its stride.
            /// </summary>
            public NativeArray<T> GetVertexData<T>(int stream = 0) where T : struct
            {
                return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(m_Buffers.Streams[stream], m_Buffers.StreamLengths[stream] / Unsafe.SizeOf<T>(), Allocator.None);
            }

            /// <summary>
            /// Aliases the index buffer's memory.
            /// </summary>
            public NativeArray<T> GetIndexData<T>() where T : struct
            {
                return NativeArrayUnsafeUtility.ConvertExistingDataToNativeArray<T>(m_Buffers.Index, m_Buffers.IndexByteLength / Unsafe.SizeOf<T>(), Allocator.None);
            }

            public SubMeshDescriptor GetSubMesh(int index) => m_Buffers.SubMeshes[index];

            /// <summary>
            /// The descriptor is stored exactly as given in this stub; Unity's SetSubMesh also
            /// takes MeshUpdateFlags and, by default, recalculates the sub-mesh bounds from its
            /// indices.
            /// </summary>
            public void SetSubMesh(int index, SubMeshDescriptor desc)
            {
                m_Buffers.SubMeshes[index] = desc;
            }
        }
    }
}
