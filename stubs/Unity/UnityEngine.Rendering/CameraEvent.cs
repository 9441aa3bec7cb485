// Stand-in for UnityEngine.Rendering.CameraEvent (engine rendering): where in a camera's frame a
// command buffer runs.
namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        AfterLighting = 6,
    }
}
