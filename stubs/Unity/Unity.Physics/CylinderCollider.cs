// Stand-in for CylinderCollider (com.unity.physics): a cylinder collider blob that keeps its geometry, which the queries read.
namespace Unity.Physics
{
    public unsafe struct CylinderCollider
    {
        internal ColliderHeader m_Header;
        CylinderGeometry m_Geometry;

        public ColliderType Type => m_Header.Type;

        public CollisionFilter Filter
        {
            get => m_Header.Filter;
            set => m_Header.Filter = value;
        }

        public CylinderGeometry Geometry
        {
            get => m_Geometry;
            set => m_Geometry = value;
        }

        public static PhysicsBlobReference<Collider> Create(CylinderGeometry geometry) => Create(geometry, CollisionFilter.Default, Material.Default);

        public static PhysicsBlobReference<Collider> Create(CylinderGeometry geometry, CollisionFilter filter, Material material)
        {
            var blob = PhysicsBlobReference<Collider>.Allocate(sizeof(CylinderCollider));
            var c = (CylinderCollider*)blob.GetUnsafePtr();
            c->m_Header = new ColliderHeader { Type = ColliderType.Cylinder, MemorySize = sizeof(CylinderCollider), Filter = filter, Material = material };
            // The geometry is stored unchecked here, whereas Unity Physics' Create rejects invalid
            // cylinder geometry, such as a negative height or radius, with an exception.
            c->m_Geometry = geometry;
            return blob;
        }
    }
}
