// Stand-in for SphereCollider (com.unity.physics): a sphere collider blob that keeps its geometry, which the queries read.
namespace Unity.Physics
{
    public unsafe struct SphereCollider
    {
        internal ColliderHeader m_Header;
        SphereGeometry m_Geometry;

        public ColliderType Type => m_Header.Type;

        public CollisionFilter Filter
        {
            get => m_Header.Filter;
            set => m_Header.Filter = value;
        }

        public float Radius => m_Geometry.Radius;

        public SphereGeometry Geometry
        {
            get => m_Geometry;
            set => m_Geometry = value;
        }

        public static PhysicsBlobReference<Collider> Create(SphereGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);

        public static PhysicsBlobReference<Collider> Create(SphereGeometry geometry, CollisionFilter filter, Material material)
        {
            var blob = PhysicsBlobReference<Collider>.Allocate(sizeof(SphereCollider));
            var c = (SphereCollider*)blob.GetUnsafePtr();
            c->m_Header = new ColliderHeader { Type = ColliderType.Sphere, MemorySize = sizeof(SphereCollider), Filter = filter, Material = material };
            c->m_Geometry = geometry;
            return blob;
        }
    }
}
