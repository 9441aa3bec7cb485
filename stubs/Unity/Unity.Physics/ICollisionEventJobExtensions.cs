// Stand-in for ICollisionEventJobExtensions (com.unity.physics): runs a collision events job over the events of the simulation's last step, on the calling thread.
using Unity.Jobs;

namespace Unity.Physics
{
    public static class ICollisionEventJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, ISimulation simulation, ref PhysicsWorld world, JobHandle inputDeps)
            where T : struct, ICollisionEventsJob
        {
            inputDeps.Complete();
            foreach (var collisionEvent in simulation.CollisionEvents)
                jobData.Execute(collisionEvent);
            return default;
        }
    }
}
