// Stand-in for CollisionEvent (com.unity.physics): two bodies found touching in a step; plain values.
namespace Unity.Physics
{
    public struct CollisionEvent
    {
        public int BodyIndexA;
        public int BodyIndexB;
        public ExtId ExtIdA;
        public ExtId ExtIdB;
    }
}
