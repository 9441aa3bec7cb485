// Stand-in for UnityEngine.MeshCollider (engine): keeps its mesh and convex flag; plain values.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
    }
}
