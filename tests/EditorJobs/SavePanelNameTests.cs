using System;
using System.IO;
using Xunit;

namespace Tests.EditorParts
{
    /// <summary>A save panel opened by a menu item of the editor example takes the name typed in before the step (typed with its extension, it is not added twice).</summary>
    public class SavePanelNameTests
    {
        [Fact]
        public void TheEditorWindowMadeAtTheSelectedEditorFolderIsNamedAsTypedIntoTheSavePanel()
        {
            string project = Path.Combine(Path.GetTempPath(), "editor-example-save-panel-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(project, "Assets", "Editor"));
            try
            {
                Tests.EditorExample.EditorExampleStepTests.Run(
                    "--select Assets/Editor --set \"Save As=TileBrowser.cs\" --menu \"Assets/Editor/Create Editor Window at location\" --frames 0", project);

                string script = Path.Combine(project, "Assets", "Editor", "TileBrowser.cs");
                Assert.True(File.Exists(script));
                Assert.Contains("public class TileBrowser : BounceEditorWindow", File.ReadAllText(script));
                Assert.False(File.Exists(Path.Combine(project, "Assets", "Editor", "EditorWindowName.cs")));
                Assert.False(File.Exists(script + ".cs"));
            }
            finally
            {
                Directory.Delete(project, true);
            }
        }
    }
}
