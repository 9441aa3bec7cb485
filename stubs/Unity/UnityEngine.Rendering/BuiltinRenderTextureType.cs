// Stand-in for UnityEngine.Rendering.BuiltinRenderTextureType (engine rendering): plain enum.
namespace UnityEngine.Rendering
{
    public enum BuiltinRenderTextureType
    {
        CurrentActive = 1,
        CameraTarget = 2,
        BindableTexture = -1,
    }
}
