/*
 * Checks the custom inspectors of UiText and UiDropdown: turning localization on, setting the
 * default context from the object's place in the hierarchy, editing that context, and offering a
 * new entry when a prefab instance's text changes. Ids are read back by extracting entries into a
 * one-slot BList and taking the first. The UiText tests place the text under a Canvas object so
 * its default context has a parent in its path; Dispose destroys the canvas with the text and then
 * the scope.
 */
using Bounce.ManagedCollections;
using Bounce.Unmanaged;
using JalreLor;
using Tests.EditorParts;
using UnityEditor;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.LocalizationEditor
{
    [Collection("Editor")]
    public class LocalizedTextEditorTests : System.IDisposable
    {
        private readonly EditorScope _editor = new EditorScope();
        private readonly GameObject _canvas = new GameObject("Canvas");
        private readonly UiText _text;

        public LocalizedTextEditorTests()
        {
            var title = new GameObject("Title");
            title.transform.SetParent(_canvas.transform);
            _text = title.AddComponent<UiText>();
            _text.text = "Play";
        }

        public void Dispose()
        {
            Object.DestroyImmediate(_canvas);
            _editor.Dispose();
        }

        /// <summary>
        /// Reads the id of the text's first entry, the value the tests compare across steps.
        /// </summary>
        private static NGuid IdOf(UiText text)
        {
            var entries = new BList<Entry>(1);
            text.ExtractEntries(entries);
            return entries[0].Id;
        }

        [Fact]
        public void LocalizingATextGivesItAnIdWithItsDefaultContext()
        {
            var editor = Editor.CreateEditor(_text);
            // CreateEditor must pick the custom UiTextEditor for a UiText.
            Assert.IsType<UiTextEditor>(editor);

            GUIDriver.Click("Should be localized");
            var shown = GUIDriver.Pass(editor.OnInspectorGUI);
            Assert.True(_text.ShouldBeLocalized);
            // Turning localization on alone leaves the id at its default value.
            Assert.Contains("Label Localization Id: " + default(NGuid), shown);

            GUIDriver.Click("Set default context");
            GUIDriver.Pass(editor.OnInspectorGUI);

            // The default context is the path from the root: Canvas/Title.
            Assert.Equal("Canvas/Title", _text.Context);
            NGuid id = IdOf(_text);
            Assert.NotEqual(default, id);
            shown = GUIDriver.Pass(editor.OnInspectorGUI);
            Assert.Contains("Label Localization Id: " + id, shown);
            // Once the context is set, the button is no longer offered.
            Assert.DoesNotContain("Button [Set default context]", shown);
            // The stock text panel follows, keeping the text.
            Assert.Contains("TextArea: Play", shown);
        }

        [Fact]
        public void EditingTheContextKeepsAnIdTheTextHas()
        {
            // Already localized with ids, as a saved text would be.
            _text.ShouldBeLocalized = true;
            _text.SetNewIds();
            NGuid id = IdOf(_text);
            var editor = Editor.CreateEditor(_text);

            // The context is edited through the text area the editor draws.
            GUIDriver.Set("TextArea", "Menu/Play button");
            GUIDriver.Pass(editor.OnInspectorGUI);

            Assert.Equal("Menu/Play button", _text.Context);
            // A changed context keeps the id the text already had.
            Assert.Equal(id, IdOf(_text));
        }

        [Fact]
        public void ATextChangedOnAPrefabInstanceCanGetANewEntry()
        {
            var root = new GameObject("Label");
            var text = root.AddComponent<UiText>();
            text.text = "Play";
            text.ShouldBeLocalized = true;
            text.Context = "Label";
            text.SetNewIds();
            NGuid id = IdOf(text);
            // A fresh file name each run, so no earlier asset is met.
            string prefabPath = "Assets/EditorTest" + System.Guid.NewGuid().ToString("N") + ".prefab";
            // Connecting makes the object a prefab instance, which the new-entry offer depends on.
            var prefab = PrefabUtility.SaveAsPrefabAssetAndConnect(root, prefabPath, InteractionMode.AutomatedAction);
            var editor = Editor.CreateEditor(text);
            try
            {
                // While the text matches the prefab, there is no offer.
                Assert.DoesNotContain("Button [Text changed, create new entry]", GUIDriver.Pass(editor.OnInspectorGUI));

                // A text differing from the prefab's makes the offer show.
                text.text = "Start";
                GUIDriver.Click("Text changed, create new entry");
                GUIDriver.Pass(editor.OnInspectorGUI);

                Assert.NotEqual(id, IdOf(text));
                // The new id is itself a change of the instance: the offer is gone.
                Assert.DoesNotContain("Button [Text changed, create new entry]", GUIDriver.Pass(editor.OnInspectorGUI));
            }
            finally
            {
                // The asset and both objects are removed even when an assert fails.
                AssetDatabase.DeleteAsset(prefabPath);
                Object.DestroyImmediate(prefab);
                Object.DestroyImmediate(root);
            }
        }

        [Fact]
        public void TheTextParametersFieldTakesAParametersAsset()
        {
            var parameters = ScriptableObject.CreateInstance<TextParameters>();
            // An unsaved instance is enough for the object field; the test destroys it afterwards.
            GUIDriver.Set("Text Parameters", parameters);

            GUIDriver.Pass(Editor.CreateEditor(_text).OnInspectorGUI);

            Assert.Same(parameters, _text.TextParameters);
            Object.DestroyImmediate(parameters);
        }
    }

    /// <summary>
    /// Same flow for UiDropdown: sitting at the root, its default context is its own name, Menu.
    /// </summary>
    [Collection("Editor")]
    public class UiDropdownEditorTests : System.IDisposable
    {
        private readonly EditorScope _editor = new EditorScope();
        private readonly GameObject _menu = new GameObject("Menu");

        public void Dispose()
        {
            Object.DestroyImmediate(_menu);
            _editor.Dispose();
        }

        [Fact]
        public void LocalizingADropdownGivesItAnIdWithItsDefaultContext()
        {
            var dropdown = _menu.AddComponent<UiDropdown>();
            var editor = Editor.CreateEditor(dropdown);
            Assert.IsType<UiDropdownEditor>(editor);

            GUIDriver.Click("Should be localized");
            // Both clicks are queued before one pass, and both take effect.
            GUIDriver.Click("Set default context");
            GUIDriver.Pass(editor.OnInspectorGUI);

            Assert.True(dropdown.ShouldBeLocalized);
            Assert.Equal("Menu", dropdown.Context);
            var entries = new BList<Entry>(1);
            dropdown.ExtractEntries(entries);
            Assert.NotEqual(default, (NGuid)entries[0].Id);
        }
    }
}
