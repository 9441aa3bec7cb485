// Stand-in for ColliderCastHit (com.unity.physics): a collider cast hit; plain values filled by the queries.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct ColliderCastHit : IQueryResult
    {
        public float Fraction { get; set; }
        public int RigidBodyIndex { get; set; }
        public ColliderKey ColliderKey { get; set; }
        public Material Material { get; set; }
        public ExtId ExtId { get; set; }
        public float3 Position { get; set; }
        /// <summary>Points away from the hit body, towards the query.</summary>
        public float3 SurfaceNormal { get; set; }
    }
}
