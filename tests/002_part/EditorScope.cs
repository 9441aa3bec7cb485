using System;
using System.IO;
using System.Linq;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Tests.EditorParts
{
    /// <summary>
    /// The editor tests open projects (the current directory), select objects and queue GUI input, all
    /// held in statics, so they run on their own, one at a time.
    /// </summary>
    [CollectionDefinition("Editor", DisableParallelization = true)]
    public class EditorCollection
    {
    }

    /// <summary>
    /// The editor out of play mode, with a new project in a temp folder opened when asked for; at the end
    /// the project is closed and removed, open windows closed and unused GUI input dropped.
    /// </summary>
    internal sealed class EditorScope : IDisposable
    {
        public string ProjectPath { get; private set; }

        public EditorScope(bool withProject = false)
            : this(withProject ? Path.Combine(Path.GetTempPath(), "editor-test-" + Guid.NewGuid().ToString("N")) : null)
        {
        }

        public EditorScope(string projectPath)
        {
            EditorApplication.isPlaying = false;
            GUIDriver.ClearInput();
            ProjectPath = projectPath;
            if (projectPath != null)
                EditorApplication.OpenProject(projectPath);
        }

        public string Full(string assetPath) => Path.Combine(ProjectPath, assetPath);

        public void Write(string assetPath, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Full(assetPath)));
            File.WriteAllText(Full(assetPath), text);
        }

        public void Dispose()
        {
            foreach (EditorWindow window in EditorWindow.openWindows.ToArray())
                window.Close();
            GUIDriver.ClearInput();
            Selection.activeObject = null;
            if (ProjectPath != null)
            {
                EditorApplication.CloseProject();
                Directory.Delete(ProjectPath, true);
            }
            EditorApplication.isPlaying = true;
        }
    }
}
