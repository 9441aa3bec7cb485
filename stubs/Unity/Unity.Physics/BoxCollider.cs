// Stand-in for BoxCollider (com.unity.physics): a box collider blob that keeps its geometry, which the queries read.
namespace Unity.Physics
{
    public unsafe struct BoxCollider
    {
        internal ColliderHeader m_Header;
        BoxGeometry m_Geometry;

        public ColliderType Type => m_Header.Type;

        public CollisionFilter Filter
        {
            get => m_Header.Filter;
            set => m_Header.Filter = value;
        }

        public BoxGeometry Geometry
        {
            get => m_Geometry;
            set => m_Geometry = value;
        }

        public static PhysicsBlobReference<Collider> Create(BoxGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);

        public static PhysicsBlobReference<Collider> Create(BoxGeometry geometry, CollisionFilter filter, Material material)
        {
            var blob = PhysicsBlobReference<Collider>.Allocate(sizeof(BoxCollider));
            var c = (BoxCollider*)blob.GetUnsafePtr();
            c->m_Header = new ColliderHeader { Type = ColliderType.Box, MemorySize = sizeof(BoxCollider), Filter = filter, Material = material };
            // The geometry is stored unchecked here, whereas Unity Physics' Create rejects invalid
            // box geometry, such as a negative size, with an exception.
            c->m_Geometry = geometry;
            return blob;
        }
    }
}
