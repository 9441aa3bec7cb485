// Stand-in for UnityEngine.BoxCollider (engine): keeps its centre and size; plain values.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
    }
}
