// Stand-in for IQueryResult (com.unity.physics): what every query hit reports; plain interface.
using Unity.Mathematics;

namespace Unity.Physics
{
    public interface IQueryResult
    {
        float Fraction { get; }
        int RigidBodyIndex { get; }
        ColliderKey ColliderKey { get; }
        Material Material { get; }
        ExtId ExtId { get; }
        float3 Position { get; }
        float3 SurfaceNormal { get; }
    }
}
