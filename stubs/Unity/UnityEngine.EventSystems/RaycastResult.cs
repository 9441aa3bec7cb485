// Stand-in for RaycastResult (Unity UI package): a UI raycast hit, plain; the stand-in makes none.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
    }
}
