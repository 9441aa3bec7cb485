// Stand-in for UnityEngine.MeshFilter (engine rendering): plain, it keeps the mesh set on it.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }
}
