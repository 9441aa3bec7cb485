// Stand-in for PhysicsDamping (com.unity.physics): how fast a body's linear and angular velocity decay; plain values.
namespace Unity.Physics
{
    public struct PhysicsDamping
    {
        public float Linear;
        public float Angular;
    }
}
