// Stand-in for UnityEditor.ProjectWindowUtil (editor API): creating an asset from the project window; the proposed name is taken as typed (made unique under Assets/) and the asset is saved and selected.
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class ProjectWindowUtil
    {
        public static void CreateAsset(Object asset, string pathName)
        {
            var path = AssetDatabase.GenerateUniqueAssetPath(pathName.StartsWith("Assets/") ? pathName : "Assets/" + pathName);
            AssetDatabase.CreateAsset(asset, path);
            Selection.activeObject = asset;
        }
    }
}
