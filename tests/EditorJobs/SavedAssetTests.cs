using System;
using System.IO;
using Tests.EditorExample;
using Xunit;

namespace Tests.EditorParts
{
    /// <summary>An asset saved in one run of the editor example is there, as saved, in the next run on the same project.</summary>
    public class SavedAssetTests
    {
        [Fact]
        public void AGraphSavedInOneRunOpensWithItsNodesInTheNext()
        {
            string project = Path.Combine(Path.GetTempPath(), "saved-asset-" + Guid.NewGuid().ToString("N"));
            try
            {
                EditorExampleStepTests.Run("--menu Assets/Create/StateMachineScript --click \"Open graph\" --context Create/State --context \"Save Asset\" --frames 0", project);
                string log = EditorExampleStepTests.Run("--select Assets/StateMachineScript.asset --click \"Open graph\" --frames 1", project);

                Assert.Contains("== Select \"Assets/StateMachineScript.asset\"\n", log);
                Assert.Contains("StateMachineGraphView of \"StateMachineScript\": 1 nodes, 0 edges\n    Node State[]\n      Port Input In", log.Substring(log.IndexOf("== Frame 1")));
            }
            finally
            {
                Directory.Delete(project, true);
            }
        }
    }
}
