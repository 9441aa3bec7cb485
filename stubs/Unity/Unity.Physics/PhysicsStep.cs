// Stand-in for PhysicsStep (com.unity.physics): step settings; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct PhysicsStep
    {
        public float3 Gravity;
        public int SolverIterationCount;

        public static readonly PhysicsStep Default = new PhysicsStep
        {
            Gravity = new float3(0, -9.81f, 0),
            SolverIterationCount = 4
        };
    }
}
