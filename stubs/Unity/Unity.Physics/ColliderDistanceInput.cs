// Stand-in for ColliderDistanceInput (com.unity.physics): a collider placed by a transform and how far to look; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public unsafe struct ColliderDistanceInput
    {
        public Collider* Collider;
        public RigidTransform Transform;
        public float MaxDistance;
    }
}
