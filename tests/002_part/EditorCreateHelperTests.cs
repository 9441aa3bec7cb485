/*
 * Checks the Assets/Editor menu items that create and find an inspector editor for a selected
 * script, plus Make Asset Dirty, in a temporary project made by EditorScope. The tests read a
 * false result from ExecuteMenuItem as the item refusing the current selection. The editor's
 * folder comes from the nearest folder holding an asmdef: an Editors folder beside it when that
 * folder is named Runtime, inside it otherwise, and below that the script's own subfolders are
 * repeated.
 */
using System.IO;
using UnityEditor;
using Xunit;

namespace Tests.EditorParts
{
    [Collection("Editor")]
    public class EditorCreateHelperTests : System.IDisposable
    {
        private readonly EditorScope _editor = new EditorScope(withProject: true);

        public void Dispose() => _editor.Dispose();

        /// <summary>
        /// Selection works on loaded assets, so the path must already be imported; a folder path
        /// selects the folder asset.
        /// </summary>
        private void Select(string assetPath) => Selection.activeObject = AssetDatabase.LoadMainAssetAtPath(assetPath);

        [Fact]
        public void WritesAnInspectorEditorForTheSelectedScriptAndSelectsIt()
        {
            // Only where the asmdef lies matters here, so "{}" is enough content.
            _editor.Write("Assets/Game/Runtime/Game.Runtime.asmdef", "{}");
            _editor.Write("Assets/Game/Runtime/AI/Brain.cs", "public class Brain : UnityEngine.MonoBehaviour {}");
            Select("Assets/Game/Runtime/AI/Brain.cs");

            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Editor/Create Inspector Editor for Selected"));

            // Beside the Runtime folder that holds the asmdef, mirroring the script's subfolder.
            string written = File.ReadAllText(_editor.Full("Assets/Game/Editors/AI/BrainEditor.cs"));
            // The generated class is marked CustomEditor for the script's type, derives from
            // BounceInspectorEditor of that type, and calls the base OnInspectorGUI.
            Assert.Contains("[CustomEditor(typeof(Brain))]", written);
            Assert.Contains("public class BrainEditor : BounceInspectorEditor<Brain>", written);
            Assert.Contains("base.OnInspectorGUI();", written);
            // The new file becomes the selection.
            Assert.Equal("Assets/Game/Editors/AI/BrainEditor.cs", AssetDatabase.GetAssetPath(Selection.activeObject));
        }

        [Fact]
        public void AnAsmdefFolderNotNamedRuntimeGetsTheEditorsFolderInside()
        {
            // Tools holds the asmdef and isn't named Runtime, so the file goes to
            // Assets/Tools/Editors/PainterEditor.cs.
            _editor.Write("Assets/Tools/Tools.asmdef", "{}");
            _editor.Write("Assets/Tools/Painter.cs", "public class Painter : UnityEngine.MonoBehaviour {}");
            Select("Assets/Tools/Painter.cs");

            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Editor/Create Inspector Editor for Selected"));

            Assert.True(File.Exists(_editor.Full("Assets/Tools/Editors/PainterEditor.cs")));
        }

        [Fact]
        public void AnExistingEditorFileIsLeftAsItIs()
        {
            _editor.Write("Assets/Tools/Tools.asmdef", "{}");
            _editor.Write("Assets/Tools/Painter.cs", "public class Painter : UnityEngine.MonoBehaviour {}");
            // An editor already at the target path is kept: the item still runs and returns true
            // but writes nothing over it.
            _editor.Write("Assets/Tools/Editors/PainterEditor.cs", "// mine");
            Select("Assets/Tools/Painter.cs");

            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Editor/Create Inspector Editor for Selected"));

            Assert.Equal("// mine", File.ReadAllText(_editor.Full("Assets/Tools/Editors/PainterEditor.cs")));
        }

        [Fact]
        public void TheMenuItemIsDisabledForEditorScriptsFoldersAndNoSelection()
        {
            _editor.Write("Assets/Tools/Tools.asmdef", "{}");
            // A script under a folder named Editor is itself editor code and is refused.
            _editor.Write("Assets/Tools/Editor/PainterTool.cs", "public class PainterTool {}");

            Select("Assets/Tools/Editor/PainterTool.cs");
            Assert.False(EditorApplication.ExecuteMenuItem("Assets/Editor/Create Inspector Editor for Selected"));
            Select("Assets/Tools");
            Assert.False(EditorApplication.ExecuteMenuItem("Assets/Editor/Create Inspector Editor for Selected"));
            Selection.activeObject = null;
            Assert.False(EditorApplication.ExecuteMenuItem("Assets/Editor/Create Inspector Editor for Selected"));

            // None of the three refused runs made the Editors folder.
            Assert.False(Directory.Exists(_editor.Full("Assets/Tools/Editors")));
        }

        [Fact]
        public void GotoEditorFolderIsEnabledOnlyOnceTheEditorsFolderExists()
        {
            _editor.Write("Assets/Tools/Tools.asmdef", "{}");
            _editor.Write("Assets/Tools/Painter.cs", "public class Painter : UnityEngine.MonoBehaviour {}");
            Select("Assets/Tools/Painter.cs");
            // Before the Editors folder exists the Goto item refuses.
            Assert.False(EditorApplication.ExecuteMenuItem("Assets/Editor/Goto Editor Folder"));

            // Writing the file makes the folder; the script is kept to show the selection changes.
            _editor.Write("Assets/Tools/Editors/PainterEditor.cs", "// mine");
            var script = Selection.activeObject;
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Editor/Goto Editor Folder"));

            Assert.NotSame(script, Selection.activeObject);
            // Goto selects the editor file for the selected script, not just the folder.
            Assert.Equal("Assets/Tools/Editors/PainterEditor.cs", AssetDatabase.GetAssetPath(Selection.activeObject));
        }

        [Fact]
        public void MakeAssetDirtyMarksTheSelection()
        {
            // No asmdef is needed for this item; any selected asset can be marked dirty.
            _editor.Write("Assets/Tools/Painter.cs", "public class Painter {}");
            Select("Assets/Tools/Painter.cs");

            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Make Asset Dirty"));

            Assert.True(EditorUtility.IsDirty(Selection.activeObject));
        }
    }
}
