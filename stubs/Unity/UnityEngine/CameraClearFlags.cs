// Stand-in for UnityEngine.CameraClearFlags (engine): plain enum.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Color = 2,
        Depth = 3,
        Nothing = 4,
    }
}
