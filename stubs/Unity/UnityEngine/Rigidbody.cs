// Stand-in for Rigidbody (engine): the physics settings of an object, read when it is converted; plain values, it simulates nothing.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float drag { get; set; } = 0f;
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { }
    }
}
