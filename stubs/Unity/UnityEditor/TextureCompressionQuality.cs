// Stand-in for UnityEditor.TextureCompressionQuality (editor API): plain enum.
namespace UnityEditor
{
    public enum TextureCompressionQuality
    {
        Fast = 0,
        Normal = 50,
        Best = 100,
    }
}
