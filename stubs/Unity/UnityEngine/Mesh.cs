// Stand-in for UnityEngine.Mesh (engine): real CPU copy; keeps its vertex streams (laid out as its vertex attributes say), index buffer, sub-meshes and bounds in native memory, read and written through Mesh.MeshData. Draws nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        internal Buffers m_Buffers = new Buffers();

        public Bounds bounds { get; set; }

        public IndexFormat indexFormat => m_Buffers.IndexFormat;

        public int subMeshCount => m_Buffers.SubMeshes.Count;

        public int vertexCount => m_Buffers.VertexCount;

        public MeshTopology GetTopology(int submesh) => m_Buffers.SubMeshes[submesh].topology;

        /// <summary>False once UploadMeshData was told to drop the CPU copy (the stand-in keeps it).</summary>
        public bool isReadable { get; private set; } = true;

        public void UploadMeshData(bool markNoLongerReadable)
        {
            if (markNoLongerReadable) isReadable = false;
        }

        /// <summary>
        /// One normal per vertex: written in place when the mesh has normals, else added in a stream
        /// of its own, keeping the other attributes. A length other than the vertex count is refused
        /// with an error, as the engine does.
        /// </summary>
        public unsafe Vector3[] normals
        {
            // Empty when the mesh has no normals.
            get
            {
                if (!TryGetVector3Attribute(VertexAttribute.Normal, out var stream, out var stride, out var offset))
                    return new Vector3[0];
                var result = new Vector3[m_Buffers.VertexCount];
                for (var i = 0; i < result.Length; i++)
                    result[i] = *(Vector3*)(m_Buffers.Streams[stream] + i * stride + offset);
                return result;
            }
            set => SetVertexAttribute(VertexAttribute.Normal, 3, value, "normals");
        }

        /// <summary>
        /// One value per vertex of a float attribute: written in place when the mesh has it, else added in a
        /// stream of its own, keeping the other attributes. A length other than the vertex count is refused
        /// with an error, as the engine does.
        /// </summary>
        unsafe void SetVertexAttribute<T>(VertexAttribute attribute, int dimension, T[] value, string arrayName) where T : unmanaged
        {
            var b = m_Buffers;
            if (value.Length != b.VertexCount)
            {
                Debug.LogError($"Mesh.{arrayName} is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return;
            }
            var n = b.IndexOf(attribute);
            if (n < 0)
            {
                var stream = 0;
                foreach (var a in b.Layout)
                    stream = Math.Max(stream, a.stream + 1);
                var saved = new byte[b.Streams.Length][];
                for (var s = 0; s < saved.Length; s++)
                {
                    saved[s] = new byte[b.StreamLengths[s]];
                    fixed (byte* dst = saved[s])
                        Buffer.MemoryCopy(b.Streams[s], dst, saved[s].Length, saved[s].Length);
                }
                var layout = new VertexAttributeDescriptor[b.Layout.Length + 1];
                Array.Copy(b.Layout, layout, b.Layout.Length);
                layout[b.Layout.Length] = new VertexAttributeDescriptor(attribute, VertexAttributeFormat.Float32, dimension, stream);
                b.SetVertexLayout(value.Length, layout);
                for (var s = 0; s < saved.Length; s++)
                    fixed (byte* src = saved[s])
                        Buffer.MemoryCopy(src, b.Streams[s], b.StreamLengths[s], saved[s].Length);
                n = b.IndexOf(attribute);
            }
            var normal = b.Layout[n];
            int stride = 0, offset = 0;
            foreach (var a in b.Layout)
            {
                if (a.stream != normal.stream) continue;
                var size = Buffers.FormatSize(a.format) * a.dimension;
                if (a.attribute < normal.attribute) offset += size;
                stride += size;
            }
            for (var i = 0; i < value.Length; i++)
                *(T*)(b.Streams[normal.stream] + i * stride + offset) = value[i];
        }

        /// <summary>The values of a float attribute of that many components; empty when the mesh has none.</summary>
        unsafe T[] GetVertexAttribute<T>(VertexAttribute attribute, int dimension) where T : unmanaged
        {
            var b = m_Buffers;
            var p = b.IndexOf(attribute);
            if (p < 0 || b.Layout[p].format != VertexAttributeFormat.Float32 || b.Layout[p].dimension != dimension) return new T[0];
            var found = b.Layout[p];
            int stride = 0, offset = 0;
            foreach (var a in b.Layout)
            {
                if (a.stream != found.stream) continue;
                var size = Buffers.FormatSize(a.format) * a.dimension;
                if (a.attribute < found.attribute) offset += size;
                stride += size;
            }
            var result = new T[b.VertexCount];
            for (var i = 0; i < result.Length; i++)
                result[i] = *(T*)(b.Streams[found.stream] + i * stride + offset);
            return result;
        }

        /// <summary>Colours kept as four floats each.</summary>
        public Color[] colors
        {
            get => GetVertexAttribute<Color>(VertexAttribute.Color, 4);
            set => SetVertexAttribute(VertexAttribute.Color, 4, value, "colors");
        }

        public Vector2[] uv
        {
            get => GetVertexAttribute<Vector2>(VertexAttribute.TexCoord0, 2);
            set => SetVertexAttribute(VertexAttribute.TexCoord0, 2, value, "uv");
        }

        public Vector4[] tangents
        {
            get => GetVertexAttribute<Vector4>(VertexAttribute.Tangent, 4);
            set => SetVertexAttribute(VertexAttribute.Tangent, 4, value, "tangents");
        }

        public void SetVertices(Unity.Collections.NativeArray<Vector3> inVertices) => SetVertices(inVertices.ToArray());

        public void SetNormals(Vector3[] inNormals) => normals = inNormals;

        public void SetNormals(Unity.Collections.NativeArray<Vector3> inNormals) => normals = inNormals.ToArray();

        public void SetTangents(Vector4[] inTangents) => tangents = inTangents;

        public void SetUVs(int channel, Vector2[] uvs) => SetVertexAttribute(VertexAttribute.TexCoord0 + channel, 2, uvs, "uv");

        public void SetTriangles(int[] triangles, int submesh) => SetSubMeshIndices(triangles, MeshTopology.Triangles, submesh);

        public void SetIndices(Unity.Collections.NativeArray<int> indices, MeshTopology topology, int submesh) => SetSubMeshIndices(indices.ToArray(), topology, submesh);

        /// <summary>Replaces one sub-mesh's indices, keeping the others; the index buffer becomes 32-bit.</summary>
        unsafe void SetSubMeshIndices(int[] indices, MeshTopology topology, int submesh)
        {
            var all = triangles;
            var subs = m_Buffers.SubMeshes;
            var count = Math.Max(subs.Count, submesh + 1);
            var parts = new int[count][];
            var topologies = new MeshTopology[count];
            for (var s = 0; s < count; s++)
            {
                if (s == submesh) { parts[s] = indices; topologies[s] = topology; }
                else if (s < subs.Count) { parts[s] = new ArraySegment<int>(all, subs[s].indexStart, subs[s].indexCount).ToArray(); topologies[s] = subs[s].topology; }
                else { parts[s] = new int[0]; topologies[s] = MeshTopology.Triangles; }
            }
            var total = 0;
            foreach (var part in parts) total += part.Length;
            m_Buffers.SetIndexLayout(total, IndexFormat.UInt32);
            subs.Clear();
            var start = 0;
            for (var s = 0; s < count; s++)
            {
                fixed (int* src = parts[s])
                    Buffer.MemoryCopy(src, (int*)m_Buffers.Index + start, (total - start) * 4, parts[s].Length * 4);
                subs.Add(new SubMeshDescriptor(start, parts[s].Length, topologies[s]));
                start += parts[s].Length;
            }
        }

        public uint GetIndexCount(int submesh) => (uint)m_Buffers.SubMeshes[submesh].indexCount;

        public uint GetIndexStart(int submesh) => (uint)m_Buffers.SubMeshes[submesh].indexStart;

        public uint GetBaseVertex(int submesh) => (uint)m_Buffers.SubMeshes[submesh].baseVertex;

        /// <summary>A hint for the GPU upload; the stand-in keeps the data as it is.</summary>
        public void MarkDynamic()
        {
        }

        /// <summary>
        /// This mesh becomes the given sub-meshes, each with all its mesh's vertices (moved by its transform when
        /// useMatrices is set), merged into one sub-mesh or one sub-mesh each. Normals, tangents, uvs and colours
        /// are kept when every mesh has them.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>();
            var n = new List<Vector3>();
            var t = new List<Vector4>();
            var uvs = new List<Vector2>();
            var c = new List<Color>();
            var parts = new List<int[]>();
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                var matrix = useMatrices ? ci.transform : Matrix4x4.identity;
                var baseVertex = v.Count;
                foreach (var p in m.vertices) v.Add(matrix.MultiplyPoint3x4(p));
                foreach (var p in m.normals) n.Add(matrix.MultiplyVector(p).normalized);
                foreach (var p in m.tangents)
                {
                    var d = matrix.MultiplyVector(new Vector3(p.x, p.y, p.z)).normalized;
                    t.Add(new Vector4(d.x, d.y, d.z, p.w));
                }
                uvs.AddRange(m.uv);
                c.AddRange(m.colors);
                var sub = m.m_Buffers.SubMeshes[ci.subMeshIndex];
                var indices = new ArraySegment<int>(m.triangles, sub.indexStart, sub.indexCount).ToArray();
                for (var i = 0; i < indices.Length; i++) indices[i] += sub.baseVertex + baseVertex;
                parts.Add(indices);
            }
            vertices = v.ToArray();
            if (n.Count == v.Count) normals = n.ToArray();
            if (t.Count == v.Count) tangents = t.ToArray();
            if (uvs.Count == v.Count) uv = uvs.ToArray();
            if (c.Count == v.Count) colors = c.ToArray();
            m_Buffers.SubMeshes.Clear();
            if (mergeSubMeshes)
                SetTriangles(parts.SelectMany(p => p).ToArray(), 0);
            else
                for (var i = 0; i < parts.Count; i++) SetTriangles(parts[i], i);
            RecalculateBounds();
        }

        /// <summary>The bounds of the vertex positions.</summary>
        public void RecalculateBounds()
        {
            var v = vertices;
            if (v.Length == 0) { bounds = default; return; }
            Vector3 min = v[0], max = v[0];
            foreach (var p in v)
            {
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
            var result = new Bounds();
            result.SetMinMax(min, max);
            bounds = result;
        }

        /// <summary>Each vertex normal is the normalised sum of the (area-weighted) normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var v = vertices;
            var t = triangles;
            var n = new Vector3[v.Length];
            for (var i = 0; i + 2 < t.Length; i += 3)
            {
                var face = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
                n[t[i]] += face;
                n[t[i + 1]] += face;
                n[t[i + 2]] += face;
            }
            for (var i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        /// <summary>Tangents from the positions, normals and first uv set: per-triangle directions summed per vertex,
        /// made orthogonal to the normal; w gives the handedness.</summary>
        public void RecalculateTangents()
        {
            var v = vertices;
            var t = triangles;
            var n = normals;
            var uvs = uv;
            if (n.Length != v.Length || uvs.Length != v.Length) return;
            var tan = new Vector3[v.Length];
            var bitan = new Vector3[v.Length];
            for (var i = 0; i + 2 < t.Length; i += 3)
            {
                int a = t[i], b = t[i + 1], c = t[i + 2];
                Vector3 e1 = v[b] - v[a], e2 = v[c] - v[a];
                Vector2 d1 = uvs[b] - uvs[a], d2 = uvs[c] - uvs[a];
                var det = d1.x * d2.y - d2.x * d1.y;
                var r = det == 0f ? 0f : 1f / det;
                var sdir = (e1 * d2.y - e2 * d1.y) * r;
                var tdir = (e2 * d1.x - e1 * d2.x) * r;
                tan[a] += sdir; tan[b] += sdir; tan[c] += sdir;
                bitan[a] += tdir; bitan[b] += tdir; bitan[c] += tdir;
            }
            var result = new Vector4[v.Length];
            for (var i = 0; i < v.Length; i++)
            {
                var o = (tan[i] - n[i] * Vector3.Dot(n[i], tan[i])).normalized;
                var w = Vector3.Dot(Vector3.Cross(n[i], tan[i]), bitan[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(o.x, o.y, o.z, w);
            }
            tangents = result;
        }

        /// <summary>
        /// Positions read from the Position attribute (three floats). Setting them lays the mesh out
        /// anew with positions only.
        /// </summary>
        public unsafe Vector3[] vertices
        {
            get
            {
                var b = m_Buffers;
                var result = new Vector3[b.VertexCount];
                var p = b.IndexOf(VertexAttribute.Position);
                if (p < 0) return result;
                var position = b.Layout[p];
                int stride = 0, offset = 0;
                foreach (var a in b.Layout)
                {
                    if (a.stream != position.stream) continue;
                    var size = Buffers.FormatSize(a.format) * a.dimension;
                    if (a.attribute < position.attribute) offset += size;
                    stride += size;
                }
                for (var i = 0; i < result.Length; i++)
                    result[i] = *(Vector3*)(b.Streams[position.stream] + i * stride + offset);
                return result;
            }
            set
            {
                m_Buffers.SetVertexLayout(value.Length, new[] { new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3, 0) });
                fixed (Vector3* src = value)
                    Buffer.MemoryCopy(src, m_Buffers.Streams[0], m_Buffers.StreamLengths[0], value.Length * sizeof(Vector3));
            }
        }

        /// <summary>
        /// As many positions as the mesh has vertices are written in place, keeping its other
        /// attributes; another count lays the mesh out anew with positions only.
        /// </summary>
        public unsafe void SetVertices(Vector3[] inVertices)
        {
            if (inVertices.Length != m_Buffers.VertexCount || !TryGetVector3Attribute(VertexAttribute.Position, out var stream, out var stride, out var offset))
            {
                vertices = inVertices;
                return;
            }
            for (var i = 0; i < inVertices.Length; i++)
                *(Vector3*)(m_Buffers.Streams[stream] + i * stride + offset) = inVertices[i];
        }

        /// <summary>Reorders the data for the GPU; the stand-in draws nothing, so it keeps the order.</summary>
        public void Optimize()
        {
        }

        /// <summary>Where a three-float attribute lies in its stream.</summary>
        bool TryGetVector3Attribute(VertexAttribute attribute, out int stream, out int stride, out int offset)
        {
            var b = m_Buffers;
            stream = stride = offset = 0;
            var p = b.IndexOf(attribute);
            if (p < 0 || b.Layout[p].format != VertexAttributeFormat.Float32 || b.Layout[p].dimension != 3) return false;
            var found = b.Layout[p];
            stream = found.stream;
            foreach (var a in b.Layout)
            {
                if (a.stream != found.stream) continue;
                var size = Buffers.FormatSize(a.format) * a.dimension;
                if (a.attribute < found.attribute) offset += size;
                stride += size;
            }
            return true;
        }

        /// <summary>A copy of a mesh has its own copy of the data.</summary>
        internal override unsafe Object CloneObject()
        {
            var copy = (Mesh)base.CloneObject();
            var src = m_Buffers;
            var dst = copy.m_Buffers = new Buffers();
            dst.SetVertexLayout(src.VertexCount, (VertexAttributeDescriptor[])src.Layout.Clone());
            for (var s = 0; s < src.Streams.Length; s++)
                Buffer.MemoryCopy(src.Streams[s], dst.Streams[s], dst.StreamLengths[s], src.StreamLengths[s]);
            dst.SetIndexLayout(src.IndexCount, src.IndexFormat);
            Buffer.MemoryCopy(src.Index, dst.Index, dst.IndexByteLength, src.IndexByteLength);
            dst.SubMeshes.Clear();
            dst.SubMeshes.AddRange(src.SubMeshes);
            return copy;
        }

        /// <summary>
        /// Indices of every sub-mesh in order. Setting them makes one sub-mesh of 32-bit indices.
        /// </summary>
        public unsafe int[] triangles
        {
            get
            {
                var b = m_Buffers;
                var result = new int[b.IndexCount];
                for (var i = 0; i < result.Length; i++)
                    result[i] = b.IndexFormat == IndexFormat.UInt16 ? ((ushort*)b.Index)[i] : ((int*)b.Index)[i];
                return result;
            }
            set
            {
                m_Buffers.SetIndexLayout(value.Length, IndexFormat.UInt32);
                fixed (int* src = value)
                    Buffer.MemoryCopy(src, m_Buffers.Index, value.Length * 4, value.Length * 4);
                m_Buffers.SubMeshes.Clear();
                m_Buffers.SubMeshes.Add(new SubMeshDescriptor(0, value.Length));
            }
        }


        /// <summary>
        /// A view of the mesh's own data; disposing it frees nothing.
        /// </summary>
        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh)
        {
            return new MeshDataArray(new[] { mesh.m_Buffers }, false);
        }

        public static MeshDataArray AllocateWritableMeshData(int meshCount)
        {
            var buffers = new Buffers[meshCount];
            for (var i = 0; i < meshCount; i++)
            {
                buffers[i] = new Buffers();
            }
            return new MeshDataArray(buffers, true);
        }

        /// <summary>
        /// The mesh takes the first entry's data as its own; the array is disposed.
        /// </summary>
        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh mesh)
        {
            var taken = data.m_Buffers[0];
            data.m_Buffers[0] = null;
            data.Dispose();
            mesh.m_Buffers.Free();
            mesh.m_Buffers = taken;
        }

        /// <summary>
        /// The data of one mesh: vertex layout and streams, index buffer and sub-meshes.
        /// </summary>
        internal sealed unsafe class Buffers
        {
            public int VertexCount;
            // Sorted by attribute: within a stream, attributes lie in VertexAttribute order.
            public VertexAttributeDescriptor[] Layout = new VertexAttributeDescriptor[0];
            public byte*[] Streams = new byte*[0];
            public int[] StreamLengths = new int[0];

            public int IndexCount;
            public IndexFormat IndexFormat = IndexFormat.UInt16;
            public byte* Index;

            public readonly List<SubMeshDescriptor> SubMeshes = new List<SubMeshDescriptor> { new SubMeshDescriptor(0, 0) };

            ~Buffers()
            {
                Free();
            }

            public int IndexOf(VertexAttribute attribute)
            {
                return Array.FindIndex(Layout, a => a.attribute == attribute);
            }

            public void SetVertexLayout(int vertexCount, VertexAttributeDescriptor[] layout)
            {
                FreeStreams();
                Array.Sort(layout, (a, b) => a.attribute.CompareTo(b.attribute));
                VertexCount = vertexCount;
                Layout = layout;

                var streamCount = 0;
                foreach (var a in layout)
                    streamCount = Math.Max(streamCount, a.stream + 1);

                Streams = new byte*[streamCount];
                StreamLengths = new int[streamCount];
                for (var s = 0; s < streamCount; s++)
                {
                    var stride = 0;
                    foreach (var a in layout)
                    {
                        if (a.stream == s)
                            stride += FormatSize(a.format) * a.dimension;
                    }
                    StreamLengths[s] = stride * vertexCount;
                    Streams[s] = (byte*)NativeMemory.AllocZeroed((nuint)Math.Max(1, StreamLengths[s]));
                }
            }

            public void SetIndexLayout(int indexCount, IndexFormat format)
            {
                NativeMemory.Free(Index);
                IndexCount = indexCount;
                IndexFormat = format;
                Index = (byte*)NativeMemory.AllocZeroed((nuint)Math.Max(1, IndexByteLength));
            }

            public int IndexByteLength => IndexCount * (IndexFormat == IndexFormat.UInt16 ? 2 : 4);

            public void Free()
            {
                FreeStreams();
                NativeMemory.Free(Index);
                Index = null;
                IndexCount = 0;
            }

            private void FreeStreams()
            {
                for (var s = 0; s < Streams.Length; s++)
                {
                    NativeMemory.Free(Streams[s]);
                }
                Streams = new byte*[0];
                StreamLengths = new int[0];
            }

            internal static int FormatSize(VertexAttributeFormat format)
            {
                switch (format)
                {
                    case VertexAttributeFormat.Float32:
                    case VertexAttributeFormat.UInt32:
                    case VertexAttributeFormat.SInt32:
                        return 4;
                    case VertexAttributeFormat.Float16:
                    case VertexAttributeFormat.UNorm16:
                    case VertexAttributeFormat.SNorm16:
                    case VertexAttributeFormat.UInt16:
                    case VertexAttributeFormat.SInt16:
                        return 2;
                    default:
                        return 1;
                }
            }
        }
    }
}
