// Stand-in for Collider (com.unity.physics): the common view of any collider blob; reads its real shape for bounds, mass and distance queries.
using Unity.Mathematics;

namespace Unity.Physics
{
    public unsafe struct Collider
    {
        internal ColliderHeader m_Header;

        public ColliderType Type => m_Header.Type;
        public int MemorySize => m_Header.MemorySize;

        public CollisionFilter Filter
        {
            get => m_Header.Filter;
            set => m_Header.Filter = value;
        }

        internal Collider* Ptr => (Collider*)System.Runtime.CompilerServices.Unsafe.AsPointer(ref this);

        public MassProperties MassProperties => QueryEngine.MassPropertiesOf(Ptr);

        public Aabb CalculateAabb() => CalculateAabb(RigidTransform.identity);

        public Aabb CalculateAabb(RigidTransform transform) => QueryEngine.BoundsOf(Ptr, transform);

        /// <summary>
        /// Closest approach of the input collider (placed by input.Transform in this collider's space)
        /// to this collider, if within input.MaxDistance. The hit lies on this collider.
        /// </summary>
        public bool CalculateDistance(ColliderDistanceInput input, out DistanceHit closestHit)
            => QueryEngine.ColliderDistance(Ptr, RigidTransform.identity, input, out closestHit);

        /// <summary>Closest point of this collider to input.Position (in this collider's space), if within input.MaxDistance.</summary>
        public bool CalculateDistance(PointDistanceInput input, out DistanceHit closestHit)
            => QueryEngine.PointDistance(Ptr, input, out closestHit);
    }
}
