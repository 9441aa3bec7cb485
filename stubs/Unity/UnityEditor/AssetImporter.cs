// Stand-in for UnityEditor.AssetImporter (editor API): plain; one importer per asset path, keeping its settings (nothing is imported again).
using System.Collections.Generic;

namespace UnityEditor
{
    public class AssetImporter
    {
        static readonly Dictionary<string, AssetImporter> s_ByPath = new Dictionary<string, AssetImporter>();

        /// <summary>A texture importer for any path, as the parts ask only for those.</summary>
        public static AssetImporter GetAtPath(string path)
        {
            if (!s_ByPath.TryGetValue(path, out var importer))
                s_ByPath[path] = importer = new TextureImporter();
            return importer;
        }

        public void SaveAndReimport()
        {
        }
    }
}
