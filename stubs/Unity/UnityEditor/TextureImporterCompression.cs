// Stand-in for UnityEditor.TextureImporterCompression (editor API): plain enum.
namespace UnityEditor
{
    public enum TextureImporterCompression
    {
        Uncompressed = 0,
        Compressed = 1,
    }
}
