// Stand-in for MotionData (com.unity.physics): the moving frame of a dynamic body, which the step advances; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct MotionData
    {
        public RigidTransform WorldFromMotion;
        public RigidTransform BodyFromMotion;
        public float LinearDamping;
        public float AngularDamping;
    }
}
