// Stand-in for OverlapAabbInput (com.unity.physics): a box and the filter for an overlap query; plain values.
namespace Unity.Physics
{
    public struct OverlapAabbInput
    {
        public Aabb Aabb;
        public CollisionFilter Filter;
    }
}
