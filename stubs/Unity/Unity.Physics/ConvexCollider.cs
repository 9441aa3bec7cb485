// Stand-in for ConvexCollider (com.unity.physics): a convex hull blob kept as its point set; the queries use the hull of those points exactly.
using Unity.Collections;
using Unity.Mathematics;

namespace Unity.Physics
{
    public unsafe struct ConvexCollider
    {
        internal ColliderHeader m_Header;
        internal int m_NumVertices;
        internal int m_VerticesOffset;

        public ColliderType Type => m_Header.Type;

        public CollisionFilter Filter
        {
            get => m_Header.Filter;
            set => m_Header.Filter = value;
        }

        internal float3* Vertices => (float3*)((byte*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref this) + m_VerticesOffset);

        public Aabb CalculateAabb() => QueryEngine.BoundsOf((Collider*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref this), RigidTransform.identity);

        public static PhysicsBlobReference<Collider> Create(NativeArray<float3> points, ConvexHullGenerationParameters generationParameters, CollisionFilter filter, Material material)
        {
            int headSize = (sizeof(ConvexCollider) + 15) & ~15;
            // The generationParameters argument goes unused, so the points are stored as given
            // with no bevel radius or simplification, whereas Unity Physics builds a reduced hull
            // from them using those parameters.
            int size = headSize + points.Length * sizeof(float3);
            var blob = PhysicsBlobReference<Collider>.Allocate(size);
            var c = (ConvexCollider*)blob.GetUnsafePtr();
            c->m_Header = new ColliderHeader { Type = ColliderType.Convex, MemorySize = size, Filter = filter, Material = material };
            c->m_NumVertices = points.Length;
            c->m_VerticesOffset = headSize;
            for (int i = 0; i < points.Length; i++) c->Vertices[i] = points[i];
            return blob;
        }
    }
}
