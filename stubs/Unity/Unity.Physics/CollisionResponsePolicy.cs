// Stand-in for CollisionResponsePolicy (com.unity.physics): how a collider answers contacts; plain enum.
namespace Unity.Physics
{
    public enum CollisionResponsePolicy : byte
    {
        Collide = 0,
        RaiseTriggerEvents = 1,
        CollideRaiseCollisionEvents = 2,
        None = 3
    }
}
