// Stand-in for UnityEngine.Space (engine core): which frame Transform.Translate and Rotate work in.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
