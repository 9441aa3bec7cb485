/*
 * Checks ScriptableObjectUtility's two ways of making assets: CreateAsset puts a new asset in the
 * selected folder under a name not yet taken and selects it, while GetAssetAtLocation makes an
 * asset and any folders on its path, or returns the one already there.
 */
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    [Collection("Editor")]
    public class ScriptableObjectUtilityTests : System.IDisposable
    {
        private readonly EditorScope _editor = new EditorScope(withProject: true);

        public void Dispose() => _editor.Dispose();

        [Fact]
        public void NewAssetsGoInTheSelectedFolderUnderFreeNames()
        {
            // Writing a file inside makes Data exist as a folder asset that can be selected.
            _editor.Write("Assets/Data/Readme.txt", "");
            var folder = AssetDatabase.LoadMainAssetAtPath("Assets/Data");
            Selection.activeObject = folder;
            ScriptableObjectUtility.CreateAsset<PrefabThumbnailCollection>();
            var first = Selection.activeObject;
            // CreateAsset left the first asset selected, so the folder is selected again.
            Selection.activeObject = folder;
            ScriptableObjectUtility.CreateAsset<PrefabThumbnailCollection>();

            Assert.Equal("Assets/Data/New PrefabThumbnailCollection.asset", AssetDatabase.GetAssetPath(first));
            // The plain name is taken, so the second asset gets " 1" added.
            Assert.Equal("Assets/Data/New PrefabThumbnailCollection 1.asset", AssetDatabase.GetAssetPath(Selection.activeObject));
            Assert.True(System.IO.File.Exists(_editor.Full("Assets/Data/New PrefabThumbnailCollection 1.asset")));
        }

        [Fact]
        public void GetAssetAtLocationMakesTheFoldersAndTheAssetOnce()
        {
            var made = ScriptableObjectUtility.GetAssetAtLocation<PrefabThumbnailCollection>("Assets/Settings/Editor/Thumbs.asset");

            Assert.NotNull(made);
            Assert.True(System.IO.Directory.Exists(_editor.Full("Assets/Settings/Editor")));
            // The second call loads the asset made by the first instead of making another.
            Assert.Same(made, ScriptableObjectUtility.GetAssetAtLocation<PrefabThumbnailCollection>("Assets/Settings/Editor/Thumbs.asset"));
        }
    }
}
