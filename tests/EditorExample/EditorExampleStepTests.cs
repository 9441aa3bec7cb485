using System;
using System.IO;
using Xunit;

namespace Tests.EditorExample
{
    /// <summary>
    /// The editor example (EditorExample/Program.cs) run as its own process with steps, as a content maker at the
    /// editor; its output is what each window drawn shows.
    /// </summary>
    public class EditorExampleStepTests
    {
        /// <summary>The example on a project folder (a new one, deleted after, unless given), with the mod.io folder given.</summary>
        internal static string Run(string args, string project = null, string modIoFolder = null)
        {
            // The test runs from tests/bin/<configuration>/<framework>/; the example's build sits beside it as EditorExample/bin/...
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string dll = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "EditorExample", "bin",
                output.Parent.Name, output.Name, "EditorExample.dll");
            Assert.True(File.Exists(dll), dll);
            bool own = project == null;
            project ??= Path.Combine(Path.GetTempPath(), "editor-example-steps-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(project);

            try
            {
                return DotnetRun.Run($"\"{dll}\" --project \"{project}\" {args}", ("MODIO_DATA_DIR", modIoFolder));
            }
            finally
            {
                if (own) Directory.Delete(project, true);
            }
        }

        [Fact]
        public void AComponentAddedToASceneObjectIsSelectedAndItsInspectorTakesTheTypedValue()
        {
            string log = Run("--add BounceSphereCollider --set Radius=2 --frames 1");

            Assert.Contains("== Add Component \"BounceSphereCollider\" to \"GameObject\"", log);
            Assert.Contains("== Frame 1, window \"Inspector\" (Inspector)\n  Label GameObject (GameObject)", log);
            Assert.Contains("  Label BounceSphereCollider\n  Vector3Field Center: (0.00, 0.00, 0.00)\n  FloatField Radius: 2\n", log.Substring(log.IndexOf("== Frame 1")));
        }

        [Fact]
        public void ANodePickedFromTheGraphsRightClickMenuIsAddedAndTheGraphSaved()
        {
            string log = Run("--menu Assets/Create/StateMachineScript --click \"Open graph\" --context Create/State --context \"Save Asset\" --frames 1");

            Assert.Contains("StateMachineGraphView of \"StateMachineScript\": 1 nodes, 0 edges, unsaved\n    Node State", log);
            Assert.Contains("StateMachineGraphView of \"StateMachineScript\": 1 nodes, 0 edges\n", log.Substring(log.IndexOf("== Frame 1")));
        }
    }
}
