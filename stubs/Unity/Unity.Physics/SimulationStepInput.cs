// Stand-in for SimulationStepInput (com.unity.physics): the world, time step and gravity of one step; plain values.
using Unity.Mathematics;

namespace Unity.Physics
{
    public struct SimulationStepInput
    {
        public PhysicsWorld World;
        public float TimeStep;
        public float3 Gravity;
        public bool SynchronizeCollisionWorld;
        public int NumSolverIterations;
    }
}
