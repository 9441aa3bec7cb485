// Stand-in for UnityEngine.TextureFormat (engine): plain enum of the texture formats the parts name.
namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
    }
}
