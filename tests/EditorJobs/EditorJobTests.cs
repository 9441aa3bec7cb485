/*
 * Drives editor tools through the Unity editor's own surfaces: a Create menu item, inspector and
 * toolbar buttons, the save panel's text field, and mod.io sign-in across two runs. Each test gets
 * a fresh EditorScope project. Dispose signs out of mod.io, disposes the scope and clears the
 * static last scene view, so no test inherits another's editor state. The shared "Editor"
 * collection keeps these tests from running in parallel with each other.
 */
using System;
using System.IO;
using System.Linq;
using JalreLor;
using ModIO;
using Spaghet;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Tests.EditorParts
{
    /// <summary>Editor tools' jobs that rest on the editor's own part: its Create menu, its buttons, its save panel, the mod.io plug-in's sign-in.</summary>
    [Collection("Editor")]
    public class EditorJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own scope.
        /// </summary>
        private readonly EditorScope _editor = new EditorScope(true);

        public void Dispose()
        {
            // signed out of the test's mod.io folder, which keeps the sign-in
            EditorApplication.ExecuteMenuItem("TaleSpire/ModIO/Sign Out");
            _editor.Dispose();
            // Two tests set this static. Clearing it stops a later test from picking up their
            // window.
            SceneView.lastActiveSceneView = null;
        }

        [Fact]
        public void TheCreateMenuItemOfTextParametersMakesTheAssetWhoseInspectorIsDrawn()
        {
            // ExecuteMenuItem returns false for a menu path it cannot find, hence the assert.
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Create/ScriptableObjects/JalreLor/Text Parameters"));

            var parameters = Assert.IsType<TextParameters>(Selection.activeObject);
            // The asset path is relative to the project, while _editor.Full maps it to the file on
            // disk.
            Assert.Equal("Assets/Data.asset", AssetDatabase.GetAssetPath(parameters));
            Assert.True(File.Exists(_editor.Full("Assets/Data.asset")));
            var shown = GUIDriver.Pass(Editor.CreateEditor(parameters).OnInspectorGUI);
            Assert.Contains("Button [Update all UI Elements]", shown);
        }

        [Fact]
        public void AThrowingSaveButtonIsLoggedAndTheGraphWindowGoesOn()
        {
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Create/RealtimeScript"));
            // The new script's inspector has exactly one button, and clicking it opens the graph
            // window.
            Editor.CreateEditor(Selection.activeObject).CreateInspectorGUI().Children().OfType<Button>().Single().Click();
            var window = EditorWindow.openWindows.OfType<RealtimeGraphWindow>().Single();
            var save = window.graphView.Children().OfType<RealtimeToolbarView>().Single().Buttons.Single(b => b.text == "Save");

            // The graph made from the menu has no script to save to.
            TextWriter console = Console.Error;
            var log = new StringWriter();
            // Console.Error is swapped for a StringWriter to capture the editor's log. The finally
            // block restores it even if Click throws.
            Console.SetError(log);
            try
            {
                save.Click();
            }
            finally
            {
                Console.SetError(console);
            }

            // The exception shows in the log and the window is still open, so the throw was
            // reported rather than closing the graph window.
            Assert.Contains("[Exception] System.NullReferenceException", log.ToString());
            Assert.Contains(window, EditorWindow.openWindows);
        }

        [Fact]
        public void ASavedCreatureIsNamedAsTypedIntoTheSavePanel()
        {
            SceneView.lastActiveSceneView = EditorWindow.GetWindow<SceneView>();
            CreatureEditorTests.SetUpSceneToolsPrefab();
            CreatureEditorWindow window = CreatureEditorTests.OpenWithModel("Cave Troll");

            GUIDriver.Click("SAVE");
            GUIDriver.Set("Save As", "Cave Troll");
            window.Repaint();

            Assert.True(File.Exists(_editor.Full("Cave Troll.tsMod")));
            // Rules out a file saved with an empty name before the typed name took effect.
            Assert.False(File.Exists(_editor.Full(".tsMod")));
            // the file the publisher takes
            Assert.Equal(Path.GetFullPath(_editor.Full("Cave Troll.tsMod")), Path.GetFullPath(window.GetTools().LastFilePath));
        }

        /// <summary>
        /// A creature published (signing in to mod.io) in one run is listed by the bulk updater of the next run, the
        /// editor example with README's command on the same mod.io folder.
        /// </summary>
        [Fact]
        public void TheBulkUpdaterOfTheNextRunListsThePublishedCreature()
        {
            string modIoFolder = Path.Combine(_editor.ProjectPath, "mod.io");
            // Points mod.io's data at the project folder so the sign-in is stored there. It is
            // cleared in the finally block so later tests do not inherit it.
            Environment.SetEnvironmentVariable("MODIO_DATA_DIR", modIoFolder);
            try
            {
                Assert.True(ModIOUnity.InitializeForUser("default").Succeeded());
                SceneView.lastActiveSceneView = EditorWindow.GetWindow<SceneView>();
                CreatureEditorTests.SetUpSceneToolsPrefab();
                Publisher publisher = PublisherTests.OpenPublisher("Cave Troll");
                PublisherTests.Fill(publisher, "Cave Troll", "A troll from the deep caves");
                PublisherTests.UploadAndWait(publisher);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MODIO_DATA_DIR", null);
            }

            // The second run uses another project path but the same mod.io folder, so it can only
            // list the creature if the stored sign-in carries over. The empty --click targets a
            // control whose label is empty.
            string log = Tests.EditorExample.EditorExampleStepTests.Run("--menu \"TaleSpire/Creature Modding\" --menu \"TaleSpire/Bulk Updater\" --click \"\" --click mod.io",
                Path.Combine(_editor.ProjectPath, "Second"), modIoFolder);

            // This message in the log would mean the stored sign-in was not picked up.
            Assert.DoesNotContain("Not logged in!", log);
            Assert.Contains("Label Cave Troll", log);
        }
    }
}
