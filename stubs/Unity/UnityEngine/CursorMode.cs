// Stand-in for UnityEngine.CursorMode (engine core): how a cursor image is drawn.
namespace UnityEngine
{
    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }
}
