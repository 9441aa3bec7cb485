// Stand-in for UnityEngine.CapsuleCollider (engine): keeps its centre, radius, height and axis (0 x, 1 y, 2 z); plain values.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
    }
}
