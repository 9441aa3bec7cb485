// Stand-in for UnityEngine.PrimitiveType (engine core): the built-in shapes GameObject.CreatePrimitive makes.
namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5,
    }
}
