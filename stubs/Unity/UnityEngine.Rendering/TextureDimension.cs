// Stand-in for UnityEngine.Rendering.TextureDimension (engine rendering): plain enum.
namespace UnityEngine.Rendering
{
    public enum TextureDimension
    {
        Tex2D = 2,
        Cube = 4,
    }
}
