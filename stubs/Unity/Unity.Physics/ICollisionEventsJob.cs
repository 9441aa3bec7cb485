// Stand-in for ICollisionEventsJob (com.unity.physics): a job run once for each collision event of the last step.
namespace Unity.Physics
{
    public interface ICollisionEventsJob
    {
        void Execute(CollisionEvent collisionEvent);
    }
}
