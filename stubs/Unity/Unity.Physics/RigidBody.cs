// Stand-in for RigidBody (com.unity.physics): a collider placed in the world with the id of its owner; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct RigidBody
    {
        public PhysicsBlobReference<Collider> Collider;
        public RigidTransform WorldFromBody;
        public ExtId ExtId;
        public byte CustomTags;
        public Unity.Entities.Entity Entity;
    }
}
