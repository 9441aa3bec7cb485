// Stand-in for UnityEditor.TextureImporter (editor API): plain; keeps the import settings set on it.
namespace UnityEditor
{
    public class TextureImporter : AssetImporter
    {
        public TextureImporterCompression textureCompression { get; set; }
        public bool isReadable { get; set; }
        public bool sRGBTexture { get; set; } = true;
    }
}
