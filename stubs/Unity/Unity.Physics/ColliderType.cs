// Stand-in for ColliderType (com.unity.physics): the kinds of collider a blob can hold; plain enum.
namespace Unity.Physics
{
    public enum ColliderType : byte
    {
        Convex = 0,
        Sphere = 1,
        Capsule = 2,
        Triangle = 3,
        Quad = 4,
        Box = 5,
        Cylinder = 6,
        Mesh = 7,
        Compound = 8,
        Terrain = 9
    }
}
