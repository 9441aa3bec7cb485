// Stand-in for UnityEngine.RaycastHit (engine physics): plain; no member of it is read by the parts built so far.
namespace UnityEngine
{
    public struct RaycastHit
    {
    }
}
