// Stand-in for the collider Material (com.unity.physics): friction, restitution and collision response of a collider; plain values, the response decides which contacts raise events.
namespace Unity.Physics
{
    public struct Material
    {
        public enum CombinePolicy : byte
        {
            GeometricMean,
            Minimum,
            Maximum,
            ArithmeticMean
        }

        public float Friction;
        public float Restitution;
        public CombinePolicy FrictionCombinePolicy;
        public CombinePolicy RestitutionCombinePolicy;
        public CollisionResponsePolicy CollisionResponse;
        public byte CustomTags;

        public static readonly Material Default = new Material
        {
            Friction = 0.5f,
            Restitution = 0f,
            FrictionCombinePolicy = CombinePolicy.GeometricMean,
            RestitutionCombinePolicy = CombinePolicy.Maximum,
            CollisionResponse = CollisionResponsePolicy.Collide
        };
    }
}
