// Stand-in for UnityEngine.Physics (engine): the world gravity setting; plain value.
namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    }
}
