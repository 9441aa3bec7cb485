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
        public void AGraphSavedInOneRunOpensWithItsNodesAndEdgesInTheNext()
        {
            string project = Path.Combine(Path.GetTempPath(), "saved-asset-" + Guid.NewGuid().ToString("N"));
            try
            {
                string first = EditorExampleStepTests.Run("--menu Assets/Create/StateMachineScript --click \"Open graph\" --context Create/Start --context Create/State --drag \"On Start->In\" --context \"Save Asset\" " +
                    "--menu Assets/Create/RealtimeScript --click \"Open graph\" --context \"Create Node/Add\" --context \"Create Node/Multiply\" --drag \"Out->In 0\" --frames 0 " +
                    "--drag \"Out->In 1\" --drag \"Out->In 2\" --context \"Save Asset\"", project);
                // A port name two nodes share joins one node to another, not to itself: Multiply's In 0 is taken (a spare In 1 shows), Add's is not.
                Assert.Contains("    Node Add\n      Port Input In 0\n      Port Output Out\n    Node Multiply\n      Port Input In 0\n      Port Input In 1\n      Port Output Out\n    Edge Out -> In 0\n", first);
                string log = EditorExampleStepTests.Run("--select Assets/StateMachineScript.asset --click \"Open graph\" --frames 1 " +
                    "--select Assets/RealtimeScript.asset --click \"Open graph\"", project);

                Assert.Contains("== Select \"Assets/StateMachineScript.asset\"\n", log);
                string frame = log.Substring(log.IndexOf("== Frame 1"));
                Assert.Contains("StateMachineGraphView of \"StateMachineScript\": 2 nodes, 1 edges\n    Node Starting State\n      Port Output On Start\n    Node State[]\n      Port Input In", frame);
                Assert.Contains("    Edge On Start -> In\n", frame);
                Assert.DoesNotContain("Warning", frame);
                // Multiply's edges into its second and later inputs come back with it.
                Assert.Contains("RealtimeGraphView of \"RealtimeScript\": 2 nodes, 3 edges\n", log);
                Assert.Contains("    Node Multiply\n      Port Input In 0\n      Port Input In 1\n      Port Input In 2\n      Port Input In 3\n      Port Output Out\n" +
                    "    Edge Out -> In 0\n    Edge Out -> In 1\n    Edge Out -> In 2\n", log);
            }
            finally
            {
                Directory.Delete(project, true);
            }
        }
    }
}
