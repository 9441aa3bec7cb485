// Stand-in for MeshCollider (com.unity.physics): a triangle mesh blob holding its vertices and triangles, which the queries test triangle by triangle.
using Unity.Collections;
using Unity.Mathematics;

namespace Unity.Physics
{
    public unsafe struct MeshCollider
    {
        internal ColliderHeader m_Header;
        internal int m_NumVertices;
        internal int m_NumTriangles;
        internal int m_VerticesOffset;
        internal int m_TrianglesOffset;

        public ColliderType Type => m_Header.Type;

        public CollisionFilter Filter
        {
            get => m_Header.Filter;
            set => m_Header.Filter = value;
        }

        internal float3* Vertices => (float3*)((byte*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref this) + m_VerticesOffset);
        internal int3* Triangles => (int3*)((byte*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref this) + m_TrianglesOffset);

        public Aabb CalculateAabb() => QueryEngine.BoundsOf((Collider*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), RigidTransform.identity);

        /// <summary>
        /// The vertices and triangles are copied as flat arrays after the header and no bounding
        /// volume tree is built, unlike Unity.Physics, which builds one for every mesh collider.
        /// </summary>
        public static PhysicsBlobReference<Collider> Create(NativeArray<float3> vertices, NativeArray<int3> triangles, CollisionFilter filter, Material material)
        {
            int headSize = (sizeof(MeshCollider) + 15) & ~15;
            int vertBytes = (vertices.Length * sizeof(float3) + 15) & ~15;
            int size = headSize + vertBytes + triangles.Length * sizeof(int3);
            var blob = PhysicsBlobReference<Collider>.Allocate(size);
            var c = (MeshCollider*)blob.GetUnsafePtr();
            c->m_Header = new ColliderHeader { Type = ColliderType.Mesh, MemorySize = size, Filter = filter, Material = material };
            c->m_NumVertices = vertices.Length;
            c->m_NumTriangles = triangles.Length;
            c->m_VerticesOffset = headSize;
            c->m_TrianglesOffset = headSize + vertBytes;
            for (int i = 0; i < vertices.Length; i++) c->Vertices[i] = vertices[i];
            for (int i = 0; i < triangles.Length; i++) c->Triangles[i] = triangles[i];
            return blob;
        }
    }
}
