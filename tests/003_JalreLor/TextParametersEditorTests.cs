/*
 * Checks that TextParametersEditor marks its TextParameters dirty once a serialized value changes,
 * and draws the controls for updating UI elements. Each test destroys the instance it made, then
 * the scope.
 */
using JalreLor;
using Tests.EditorParts;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.LocalizationEditor
{
    [Collection("Editor")]
    public class TextParametersEditorTests : System.IDisposable
    {
        private readonly EditorScope _editor = new EditorScope();
        private readonly TextParameters _parameters = ScriptableObject.CreateInstance<TextParameters>();

        public TextParametersEditorTests()
        {
            // As loaded from its asset, where the serialized class field is never missing.
            _parameters.Default = new TextScriptParameters();
        }

        public void Dispose()
        {
            Object.DestroyImmediate(_parameters);
            _editor.Dispose();
        }

        [Fact]
        public void AChangedSerializedValueMarksTheParametersDirty()
        {
            var editor = Editor.CreateEditor(_parameters);
            // Matched by type name.
            Assert.Equal("TextParametersEditor", editor.GetType().Name);
            GUIDriver.Pass(editor.OnInspectorGUI);
            // A pass with nothing changed leaves the object clean.
            Assert.False(EditorUtility.IsDirty(_parameters));

            // The value changes through the editor's serialized object, as an edit in the
            // inspector would.
            editor.serializedObject.FindProperty("Default.m_TextStyleHashCode").intValue = 5;
            var shown = GUIDriver.Pass(editor.OnInspectorGUI);

            Assert.True(EditorUtility.IsDirty(_parameters));
            // Auto-update reads off, and the manual Update all UI Elements button is drawn.
            Assert.Contains("Toggle Auto-update all UI Elements: off", shown);
            Assert.Contains("Button [Update all UI Elements]", shown);
        }
    }
}
