/*
 * Checks the inspector of PrefabThumbnailCollection, which keys cached prefab previews by string,
 * and that PrefabThumbnails.DeleteAllAssets empties the collection stored on disk. The collection
 * is made as the asset at Assets/BounceEditorData/Editor/prefabThumbnail_collection.asset, and
 * each GUI pass is recorded so its labels and buttons can be checked.
 */
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    [Collection("Editor")]
    public class PrefabThumbnailCollectionEditorTests : System.IDisposable
    {
        private readonly EditorScope _editor = new EditorScope(withProject: true);

        public void Dispose() => _editor.Dispose();

        [Fact]
        public void ShowsTheCountAndClearsBehindTheOptionsFoldout()
        {
            var collection = ScriptableObject.CreateInstance<PrefabThumbnailCollection>();
            // CreateAsset needs both folders to exist first.
            AssetDatabase.CreateFolder("Assets", "BounceEditorData");
            AssetDatabase.CreateFolder("Assets/BounceEditorData", "Editor");
            AssetDatabase.CreateAsset(collection, "Assets/BounceEditorData/Editor/prefabThumbnail_collection.asset");
            collection.Add("a", null);
            collection.Add("b", null);
            // A second "b" replaces nothing new, so the count shown is 2, not 3.
            collection.Add("b", null);
            var editor = Editor.CreateEditor(collection);

            var shown = GUIDriver.Pass(editor.OnInspectorGUI);
            Assert.Contains("Label Prefab Previews Catched: 2", shown);
            // CLEAR stays hidden until the Options foldout is opened.
            Assert.DoesNotContain("Button [CLEAR]", shown);

            // Each queued click is read by the next pass: one pass opens the foldout, the next
            // presses CLEAR.
            GUIDriver.Click("Options (Causion)");
            GUIDriver.Pass(editor.OnInspectorGUI);
            GUIDriver.Click("CLEAR");
            GUIDriver.Pass(editor.OnInspectorGUI);

            Assert.False(collection.HasPrefab("a"));
            Assert.Contains("Label Prefab Previews Catched: 0", GUIDriver.Pass(editor.OnInspectorGUI));
        }

        [Fact]
        public void DeletingAllThumbnailsEmptiesTheStoredCollection()
        {
            var collection = ScriptableObject.CreateInstance<PrefabThumbnailCollection>();
            AssetDatabase.CreateAsset(collection, "Assets/BounceEditorData/Editor/prefabThumbnail_collection.asset");
            collection.Add("a", null);
            // Saved first so the file holds "a" before the delete.
            EditorUtility.SetDirty(collection);
            AssetDatabase.SaveAssets();

            PrefabThumbnails.DeleteAllAssets();

            // Reading the file rather than the object shows the emptied collection was written
            // back.
            Assert.DoesNotContain("\"a\"", System.IO.File.ReadAllText(_editor.Full("Assets/BounceEditorData/Editor/prefabThumbnail_collection.asset")));
        }
    }
}
