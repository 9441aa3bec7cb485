// Stand-in for UnityEngine.Collider (engine): base of the engine's collider components; plain, keeps its material and bounds.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public PhysicMaterial sharedMaterial { get; set; }
        public Bounds bounds { get; set; }
    }
}
