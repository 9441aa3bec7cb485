// Stand-in for the common head of every Unity.Physics collider blob (com.unity.physics): type, size, filter and material, laid out first so any collider pointer reads as a Collider.
using System.Runtime.InteropServices;

namespace Unity.Physics
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct ColliderHeader
    {
        public ColliderType Type;
        public int MemorySize;
        public CollisionFilter Filter;
        public Material Material;
    }
}
