/*
 * Checks the What's New window's contents and the rule that decides when it opens by itself. The
 * read-marker file newestReadChangelog under the persistent data path is deleted before and after
 * each test, so every test starts as if no changelog had ever been read. MaybeShowWhatsNew opens
 * the window when the stored version is missing or older than the newest entry, and closing the
 * window writes the newest version back.
 */
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    [Collection("Editor")]
    public class WhatsNewTests : System.IDisposable
    {
        private readonly EditorScope _editor = new EditorScope();
        private static readonly string LastVersionPath = Path.Combine(Application.persistentDataPath, "newestReadChangelog");

        public WhatsNewTests()
        {
            File.Delete(LastVersionPath);
        }

        public void Dispose()
        {
            _editor.Dispose();
            File.Delete(LastVersionPath);
        }

        [Fact]
        public void TheWindowListsItsEntriesNewestOpen()
        {
            Assert.True(EditorApplication.ExecuteMenuItem("TaleSpire/What's New"));
            var window = Assert.IsType<WhatsNew.WhatsNewWindow>(EditorWindow.openWindows.Single());
            Assert.Equal("What's New", window.titleContent.text);

            window.Repaint();
            var versions = GUIDriver.Shown.Where(l => l.Contains("Foldout")).Select(l => l.Trim()).ToList();
            // Entries are listed newest first, and only the newest, 0.0.70, starts unfolded.
            Assert.Equal(new[] { "Foldout 0.0.70: on", "Foldout 0.0.69: off", "Foldout 0.0.68: off" }, versions);
            Assert.Contains(GUIDriver.Shown, l => l.Contains("Tag Support and so much more!"));
            Assert.DoesNotContain(GUIDriver.Shown, l => l.Contains("\"What's new\" is new"));

            // Clicking the 0.0.69 foldout opens it, so its entry text appears on the next repaint.
            GUIDriver.Click("0.0.69");
            window.Repaint();
            Assert.Contains(GUIDriver.Shown, l => l.Contains("\"What's new\" is new"));
            Assert.Contains(GUIDriver.Shown, l => l.Contains("Add button that links to the guide page."));
            Assert.Equal("0.0.70", WhatsNew.WhatsNewWindow.NewestChangelogVersion);
        }

        [Fact]
        public void ShownOnceUntilANewerVersionIsRead()
        {
            new WhatsNew().MaybeShowWhatsNew();
            var window = Assert.IsType<WhatsNew.WhatsNewWindow>(EditorWindow.openWindows.Single());

            // Closing the window stores the newest version as read.
            window.Close();
            // Closing alone writes the marker, with no repaint needed.
            Assert.Equal("0.0.70", File.ReadAllText(LastVersionPath));

            // With 0.0.70 stored as read, no window opens.
            new WhatsNew().MaybeShowWhatsNew();
            Assert.Empty(EditorWindow.openWindows);

            // Storing an older version, 0.0.69, makes 0.0.70 unread again, so the window opens
            // once more.
            File.WriteAllText(LastVersionPath, "0.0.69");
            new WhatsNew().MaybeShowWhatsNew();
            Assert.Single(EditorWindow.openWindows);
        }
    }
}
