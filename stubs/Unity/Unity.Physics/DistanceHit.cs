// Stand-in for DistanceHit (com.unity.physics): a distance query hit (Fraction is the distance); plain values filled by the queries.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct DistanceHit : IQueryResult
    {
        public float Fraction { get; set; }
        public int RigidBodyIndex { get; set; }
        public ColliderKey ColliderKey { get; set; }
        public Material Material { get; set; }
        public ExtId ExtId { get; set; }
        public float3 Position { get; set; }
        /// <summary>Points away from the hit body, towards the query.</summary>
        public float3 SurfaceNormal { get; set; }
        /// <summary>Signed distance; negative when overlapping.</summary>
        public float Distance => Fraction;
    }
}
