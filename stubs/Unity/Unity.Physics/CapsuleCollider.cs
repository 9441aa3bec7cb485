// Stand-in for CapsuleCollider (com.unity.physics): a capsule collider blob that keeps its geometry, which the queries read.
namespace Unity.Physics
{
    public unsafe struct CapsuleCollider
    {
        internal ColliderHeader m_Header;
        CapsuleGeometry m_Geometry;

        public ColliderType Type => m_Header.Type;

        public CollisionFilter Filter
        {
            get => m_Header.Filter;
            set => m_Header.Filter = value;
        }

        public CapsuleGeometry Geometry
        {
            get => m_Geometry;
            set => m_Geometry = value;
        }

        public static PhysicsBlobReference<Collider> Create(CapsuleGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);

        public static PhysicsBlobReference<Collider> Create(CapsuleGeometry geometry, CollisionFilter filter, Material material)
        {
            var blob = PhysicsBlobReference<Collider>.Allocate(sizeof(CapsuleCollider));
            var c = (CapsuleCollider*)blob.GetUnsafePtr();
            c->m_Header = new ColliderHeader { Type = ColliderType.Capsule, MemorySize = sizeof(CapsuleCollider), Filter = filter, Material = material };
            // The geometry is stored unchecked here, whereas Unity Physics' Create rejects invalid
            // capsule geometry, such as a negative radius, with an exception.
            c->m_Geometry = geometry;
            return blob;
        }
    }
}
