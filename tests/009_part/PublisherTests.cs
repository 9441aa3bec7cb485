/*
 * Drives the publisher window through the GUI driver against a mod.io data folder made fresh for
 * each test, then checks through the mod.io async API what was created or changed. The constructor
 * points MODIO_DATA_DIR at a unique temp folder before initializing mod.io for user "default".
 * Dispose signs out, disposes the editor scope and deletes the folder, so no test sees another
 * test's mods. OpenPublisher, Fill and UploadAndWait are internal static so other tests can walk
 * the same path: save and publish from the creature editor, fill the form, upload, then poll until
 * the mod and the creature's remote id exist. Polling with short sleeps keeps the asynchronous
 * upload from racing the assertions.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using ModIO;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    /// <summary>
    /// The publisher, opened from the creature editor after saving, signs in to the mod.io replacement (its data in a
    /// temp folder) and creates the mod with its file.
    /// </summary>
    [Collection("Editor")]
    public class PublisherTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every fact, so each test gets its own scope, disposed in
        /// Dispose after the sign-out menu item has run.
        /// </summary>
        private readonly EditorScope _editor = new EditorScope(true);
        /// <summary>
        /// A GUID in "N" format (32 hex digits, no dashes) makes the folder unique per test
        /// instance, so mods uploaded by one fact never appear in another's
        /// GetCurrentUserCreations.
        /// </summary>
        private readonly string _modIoFolder = Path.Combine(Path.GetTempPath(), "modio-" + Guid.NewGuid().ToString("N"));

        public PublisherTests()
        {
            // Set before InitializeForUser so that mod.io reads and writes this test's folder;
            // Dispose sets it back to null.
            Environment.SetEnvironmentVariable("MODIO_DATA_DIR", _modIoFolder);
            Assert.True(ModIOUnity.InitializeForUser("default").Succeeded());
            // Gives the editor windows a last active scene view; Dispose clears the reference
            // again.
            SceneView.lastActiveSceneView = EditorWindow.GetWindow<SceneView>();
            CreatureEditorTests.SetUpSceneToolsPrefab();
        }

        public void Dispose()
        {
            // signed out of this test's mod.io folder, which keeps the sign-in
            EditorApplication.ExecuteMenuItem("TaleSpire/ModIO/Sign Out");
            _editor.Dispose();
            SceneView.lastActiveSceneView = null;
            Environment.SetEnvironmentVariable("MODIO_DATA_DIR", null);
            // The recursive delete runs last, after the sign-out and after the variable no longer
            // names the folder, and removes everything stored there.
            Directory.Delete(_modIoFolder, true);
        }

        /// <summary>The creature is saved and published; the publisher's terms are agreed to once signed out.</summary>
        internal static Publisher OpenPublisher(string name)
        {
            // SAVE is clicked before PUBLISH so the creature is saved first, with repaints between
            // clicks giving the window GUI passes to act on them.
            CreatureEditorWindow creatureWindow = CreatureEditorTests.OpenWithModel(name);
            GUIDriver.Click("SAVE");
            creatureWindow.Repaint();
            creatureWindow.Repaint();
            GUIDriver.Click("PUBLISH");
            creatureWindow.Repaint();
            // Single throws unless exactly one publisher window is open, which also checks that
            // PUBLISH opened it.
            var publisher = (Publisher)EditorWindow.openWindows.Single(w => w is Publisher);
            publisher.Repaint(); // picks its destination, mod.io
            publisher.Repaint();
            // The agree button is clicked only when it is among the shown lines; when it is
            // absent, the form is already showing.
            if (GUIDriver.Shown.Any(l => l.Contains("[I agree]")))
            {
                GUIDriver.Click("I agree");
                publisher.Repaint();
            }
            publisher.Repaint();
            return publisher;
        }

        /// <summary>Fills in the form: the existing-mod link left empty, then name and summary.</summary>
        internal static void Fill(Publisher publisher, string name, string summary)
        {
            // Each Set fills the next text field in drawing order, so these three calls must stay
            // in the form's order: link, name, summary.
            GUIDriver.Set("TextField", "");
            GUIDriver.Set("TextField", name);
            GUIDriver.Set("TextField", summary);
            publisher.Repaint();
        }

        internal static ModProfile WaitForMod(Func<ModProfile, bool> done)
        {
            // Polls up to 200 times with 50 ms sleeps, about 10 seconds, then gives up with a
            // TimeoutException.
            for (int i = 0; i < 200; i++)
            {
                // Each query blocks on .Result; a result whose id is 0 counts as not arrived yet,
                // and the loop sleeps and asks again.
                ModProfile mod = ModIOUnityAsync.GetCurrentUserCreations(new SearchFilter()).Result.value.modProfiles.FirstOrDefault(done);
                if (mod.id.id != 0) return mod;
                Thread.Sleep(50);
            }
            throw new TimeoutException("The mod did not arrive at mod.io");
        }

        /// <summary>Uploads, and waits for the upload's last step, which remembers the creature's mod id.</summary>
        internal static ModProfile UploadAndWait(Publisher publisher)
        {
            GUIDriver.Click("Upload");
            publisher.Repaint();
            // A mod counts as uploaded only once its file has a download URL, not merely once the
            // profile exists.
            ModProfile mod = WaitForMod(m => m.modfile.downloadBinaryUrl != null);
            var creatureWindow = (CreatureEditorWindow)EditorWindow.openWindows.Single(w => w is CreatureEditorWindow);
            // After the mod exists, the creature's remote id is polled for up to 100 × 50 ms,
            // about 5 seconds; the mod is returned whether or not the id has appeared.
            for (int i = 0; i < 100 && !RemoteIdCache.GetRemoteId(creatureWindow.GetTools().Id, Publisher.RemoteDestination.ModIo, out _); i++)
                Thread.Sleep(50);
            return mod;
        }

        internal static byte[] ModFileBytes(ModProfile mod)
        {
            using var http = new HttpClient();
            // Downloads the whole mod file into memory and opens it as a zip, blocking the test
            // thread on .Result.
            using var zip = new ZipArchive(new MemoryStream(http.GetByteArrayAsync(mod.modfile.downloadBinaryUrl).Result));
            using var data = new MemoryStream();
            // Only the root.tsMod entry is copied out, since that is what the tests compare with
            // the saved creature file.
            zip.GetEntry("root.tsMod").Open().CopyTo(data);
            return data.ToArray();
        }

        [Fact]
        public void UploadCreatesTheModWithTheCreatureFile()
        {
            Publisher publisher = OpenPublisher("Cave Troll");
            Assert.Contains(GUIDriver.Shown, l => l.Contains("CREATING NEW MOD"));
            Fill(publisher, "Cave Troll", "A troll from the deep caves");
            // The Upload button is enabled once a valid name and summary are set; the next test
            // shows that a too-short summary keeps it disabled.
            Assert.Contains(GUIDriver.Shown, l => l.Contains("Button [Upload]") && !l.Contains("disabled"));

            ModProfile mod = UploadAndWait(publisher);
            Assert.Equal("Cave Troll", mod.name);
            Assert.Equal("A troll from the deep caves", mod.summary);
            // The uploaded entry must match, byte for byte, the .tsMod file in the working
            // directory.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Directory.GetCurrentDirectory(), ".tsMod")), ModFileBytes(mod));
            Assert.Equal("logo.png", mod.logoImageOriginal.filename);
        }

        [Fact]
        public void ATooShortSummaryKeepsTheUploadButtonOff()
        {
            Publisher publisher = OpenPublisher("Cave Troll");
            Fill(publisher, "Cave Troll", "Troll");

            Assert.Contains(GUIDriver.Shown, l => l.Contains("Button [Upload] (disabled)"));
            // Clicking the disabled button must create nothing, so this test's folder still holds
            // no creations.
            GUIDriver.Click("Upload");
            publisher.Repaint();
            Assert.Empty(ModIOUnityAsync.GetCurrentUserCreations(new SearchFilter()).Result.value.modProfiles);
        }

        [Fact]
        public void APublishedCreatureOpensAsItsExistingMod()
        {
            Publisher publisher = OpenPublisher("Cave Troll");
            Fill(publisher, "Cave Troll", "A troll from the deep caves");
            // Uploading records the creature's remote id, which is what the reopened publisher
            // finds.
            UploadAndWait(publisher);
            publisher.Close();

            var creatureWindow = (CreatureEditorWindow)EditorWindow.openWindows.Single(w => w is CreatureEditorWindow);
            creatureWindow.Repaint();
            GUIDriver.Click("PUBLISH");
            creatureWindow.Repaint();
            publisher = (Publisher)EditorWindow.openWindows.Single(w => w is Publisher);
            publisher.Repaint();
            publisher.Repaint();
            publisher.Repaint();
            // After reopening, the header must say UPDATING EXISTING MOD and no longer CREATING
            // NEW MOD.
            Assert.Contains(GUIDriver.Shown, l => l.Contains("UPDATING EXISTING MOD"));
            Assert.DoesNotContain(GUIDriver.Shown, l => l.Contains("CREATING NEW MOD"));
        }

        [Fact]
        public void TheSavedPhotoLoadsAsALogoAndAMissingFileAsNone()
        {
            Publisher publisher = OpenPublisher("Cave Troll");
            string photo = Path.Combine(Directory.GetCurrentDirectory(), ".png");

            Texture2D logo = Publisher.LoadImageIntoTexture(photo);
            Assert.Equal(1280, logo.width);
            Assert.Equal(720, logo.height);
            // A path with no file yields null rather than throwing.
            Assert.Null(Publisher.LoadImageIntoTexture(Path.Combine(Directory.GetCurrentDirectory(), "missing.png")));
        }

        /// <summary>The bulk updater, opened beside the creature editor, renames the published mod on the mod.io replacement.</summary>
        [Fact]
        public void UpdatingTheSelectedModRenamesItOnModIo()
        {
            Publisher publisher = OpenPublisher("Cave Troll");
            Fill(publisher, "Cave Troll", "A troll from the deep caves");
            ModProfile uploaded = UploadAndWait(publisher);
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
            // The three values go, in drawing order, to page size "50", an empty search and the
            // selected mod's new name, so their order matters.
            GUIDriver.Set("TextField", "50");
            GUIDriver.Set("TextField", "");
            GUIDriver.Set("TextField", "Cave Troll Chief");
            updater.Repaint();
            Assert.Contains(GUIDriver.Shown, l => l.Trim() == "Label Selected 1");

            GUIDriver.Click("Update Selected Profiles");
            updater.Repaint();
            updater.Repaint();

            // The same id, an unchanged summary and a single creation together show that the mod
            // was renamed in place, not created again.
            ModProfile updated = WaitForMod(m => m.name == "Cave Troll Chief");
            Assert.Equal(uploaded.id, updated.id);
            Assert.Equal("A troll from the deep caves", updated.summary);
            Assert.Single(ModIOUnityAsync.GetCurrentUserCreations(new SearchFilter()).Result.value.modProfiles);
        }
    }
}
