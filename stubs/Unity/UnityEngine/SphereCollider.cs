// Stand-in for UnityEngine.SphereCollider (engine): keeps its centre and radius; plain values.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
    }
}
