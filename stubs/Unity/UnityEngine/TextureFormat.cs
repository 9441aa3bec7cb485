// Stand-in for UnityEngine.TextureFormat (engine): plain enum of the texture formats the parts name.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        DXT5 = 12,
        RGBAFloat = 20,
    }
}
