// Stand-in for ISimulation (com.unity.physics): a simulation that steps a physics world and keeps the collision events of its last step.
using System;
using System.Collections.Generic;
using Unity.Jobs;

namespace Unity.Physics
{
    public interface ISimulation : IDisposable
    {
        JobHandle FinalSimulationJobHandle { get; }
        JobHandle FinalJobHandle { get; }
        IReadOnlyList<CollisionEvent> CollisionEvents { get; }
        void ScheduleStepJobs(SimulationStepInput input, SimulationCallbacks callbacksIn, JobHandle inputDeps, bool multiThreaded = true);
    }
}
