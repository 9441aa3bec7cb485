/*
 * Drives the LanguageManager inspector to create translation files and merge into them. Each test
 * builds the manager on an inactive object with play mode set off, and Dispose sets it on again;
 * queued GUI input is cleared on both sides so clicks can't carry into the next test. Sets and
 * clicks queued through GUIDriver act on the next inspector pass, and files a test expects are
 * named through Local so the scope knows of them.
 */
using System;
using System.IO;
using System.Linq;
using JalreLor;
using Tests.JalreLor;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.LocalizationEditor
{
    [Collection("JalreLor")]
    public class LanguageManagerEditorTests : IDisposable
    {
        private readonly LanguageTestScope _scope = new LanguageTestScope();
        private readonly Editor _editor;

        public LanguageManagerEditorTests()
        {
            EditorApplication.isPlaying = false;
            GUIDriver.ClearInput();
            var go = _scope.NewObject("Languages");
            go.SetActive(false);
            _editor = Editor.CreateEditor(go.AddComponent<LanguageManager>());
        }

        public void Dispose()
        {
            GUIDriver.ClearInput();
            EditorApplication.isPlaying = true;
            _scope.Dispose();
        }

        private string Local(string fileName)
        {
            // Full path in the local translations folder, registered with the scope's Track before
            // it is returned.
            string path = Path.Combine(LanguageManager.LocalTranslationsDirPath, fileName);
            _scope.Track(path);
            return path;
        }

        /// <summary>A pass of the inspector; opening the new file's folder has no file browser to go to here.</summary>
        private void Draw() => Record.Exception(() => GUIDriver.Pass(_editor.OnInspectorGUI));

        [Fact]
        public void TheChosenLanguageGetsANewTranslationFile()
        {
            string path = Local("fr.txt");
            GUIDriver.Set("language", "fr");
            GUIDriver.Set("Author name", "Ann");
            // With a language and an author set, the click writes fr.txt.
            GUIDriver.Click("Create New Translation");
            Draw();

            string text = File.ReadAllText(path);
            // The header holds the language and author lines, each ending in \n.
            Assert.Contains("language: fr\n", text);
            Assert.Contains("authors: Ann\n", text);
        }

        [Fact]
        public void TheCountryCountsOnlyWhenItsToggleIsOn()
        {
            string plain = Local("nl.txt");
            string withCountry = Local("nl-BE.txt");
            GUIDriver.Set("language", "nl");
            GUIDriver.Set("country", "BE");
            GUIDriver.Set("Author name", "Ann");
            GUIDriver.Click("Create New Translation");
            Draw();
            // The country toggle starts off, so BE is left out and the file is nl.txt.
            Assert.True(File.Exists(plain));

            GUIDriver.Click("Include country in designator");
            GUIDriver.Set("country", "BE");
            GUIDriver.Click("Create New Translation");
            Draw();
            // With the toggle on, the designator and the file name both become nl-BE.
            Assert.Contains("language: nl-BE\n", File.ReadAllText(withCountry));
            GUIDriver.Click("Include country in designator");
            Draw();
        }

        [Fact]
        public void NoFileIsMadeWithoutAnAuthor()
        {
            string path = Local("it.txt");
            GUIDriver.Set("language", "it");
            // An author of only spaces counts as none.
            GUIDriver.Set("Author name", "  ");
            GUIDriver.Click("Create New Translation");

            var shown = GUIDriver.Pass(_editor.OnInspectorGUI);

            // The button draws disabled and the queued click makes no file.
            Assert.Contains("Button [Create New Translation] (disabled)", shown);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void MergesIntoTheChosenFileFromTheChosenSourceLanguage()
        {
            string path = Local("da.txt");
            GUIDriver.Set("language", "da");
            GUIDriver.Set("Author name", "Ann");
            GUIDriver.Click("Create New Translation");
            Draw();
            // Both lists are cached: refreshed, they list the new file.
            GUIDriver.Click("refresh");
            GUIDriver.Click("refresh");
            Draw();

            GUIDriver.Set("Destination translation file", "da.txt");
            // The merge target and source are chosen by the labels their popups show.
            GUIDriver.Set("Source language", "None");
            GUIDriver.Click("Merge");
            var shown = GUIDriver.Pass(_editor.OnInspectorGUI);

            // The line is trimmed so indentation in the record doesn't matter.
            Assert.Contains(shown, line => line.Trim() == "Popup Destination translation file: da.txt");
            Assert.Contains("Label Last merge result: Success", shown);
            // After the merge the file still carries its header.
            Assert.Contains("language: da\n", File.ReadAllText(path));
        }
    }
}
