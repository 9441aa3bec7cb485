// Stand-in for UnityEngine.Experimental.Rendering.GraphicsFormat (engine): plain enum of the texture formats named by the code.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_SRGB,
        R8G8B8A8_UNorm,
        RGBA_DXT1_SRGB,
        RGBA_DXT1_UNorm,
        RGBA_DXT5_SRGB,
        RGBA_DXT5_UNorm,
        RGBA_BC7_SRGB,
        RGBA_BC7_UNorm,
        R8G8B8_SRGB,
        R32G32_SFloat,
        R32G32B32A32_SFloat,
    }
}
