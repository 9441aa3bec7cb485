// Stand-in for UnityEngine.Rendering.CameraEvent (engine rendering): where in a camera's frame a
// command buffer runs.
namespace UnityEngine.Rendering
{
    public enum CameraEvent
    {
        BeforeGBuffer = 2,
        AfterGBuffer = 3,
        BeforeLighting = 5,
        AfterLighting = 6,
        BeforeFinalPass = 7,
        AfterEverything = 22,
    }
}
