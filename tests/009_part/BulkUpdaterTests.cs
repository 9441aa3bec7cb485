using System;
using System.IO;
using System.Linq;
using System.Threading;
using ModIO;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    /// <summary>The bulk updater, opened beside the creature editor, renames a published mod on the mod.io replacement.</summary>
    [Collection("Editor")]
    public class BulkUpdaterTests : IDisposable
    {
        private readonly EditorScope _editor = new EditorScope(true);
        private readonly string _modIoFolder = Path.Combine(Path.GetTempPath(), "modio-" + Guid.NewGuid().ToString("N"));

        public BulkUpdaterTests()
        {
            Environment.SetEnvironmentVariable("MODIO_DATA_DIR", _modIoFolder);
            Assert.True(ModIOUnity.InitializeForUser("default").Succeeded());
            SceneView.lastActiveSceneView = EditorWindow.GetWindow<SceneView>();
            CreatureEditorTests.SetUpSceneToolsPrefab();
        }

        public void Dispose()
        {
            _editor.Dispose();
            SceneView.lastActiveSceneView = null;
            Environment.SetEnvironmentVariable("MODIO_DATA_DIR", null);
            Directory.Delete(_modIoFolder, true);
        }

        [Fact]
        public void UpdatingTheSelectedModRenamesItOnModIo()
        {
            Publisher publisher = PublisherTests.OpenPublisher("Cave Troll");
            PublisherTests.Fill(publisher, "Cave Troll", "A troll from the deep caves");
            ModProfile uploaded = PublisherTests.UploadAndWait(publisher);
            publisher.Close();

            Assert.True(EditorApplication.ExecuteMenuItem("TaleSpire/Bulk Updater"));
            var updater = (BulkUpdater)EditorWindow.openWindows.Single(w => w is BulkUpdater);
            GUIDriver.Click("");
            GUIDriver.Click("mod.io");
            updater.Repaint();
            updater.Repaint();
            Assert.Contains(GUIDriver.Shown, l => l.Trim() == "Label Cave Troll");

            // all selected, then the selected mod's name typed in (after the page size and search fields)
            GUIDriver.Click("None");
            GUIDriver.Click("All");
            updater.Repaint();
            GUIDriver.Set("TextField", "50");
            GUIDriver.Set("TextField", "");
            GUIDriver.Set("TextField", "Cave Troll Chief");
            updater.Repaint();
            Assert.Contains(GUIDriver.Shown, l => l.Trim() == "Label Selected 1");

            GUIDriver.Click("Update Selected Profiles");
            updater.Repaint();
            updater.Repaint();

            ModProfile updated = PublisherTests.WaitForMod(m => m.name == "Cave Troll Chief");
            Assert.Equal(uploaded.id, updated.id);
            Assert.Equal("A troll from the deep caves", updated.summary);
            Assert.Single(ModIOUnityAsync.GetCurrentUserCreations(new SearchFilter()).Result.value.modProfiles);
        }
    }
}
