// Stand-in for UnityEngine.CameraType (engine): what a camera renders for.
namespace UnityEngine
{
    public enum CameraType
    {
        Game = 1,
        SceneView = 2,
        Preview = 4,
        Reflection = 16,
    }
}
