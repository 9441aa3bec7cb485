/*
 * Builds small Spaghet graphs and runs RealtimeGraphProcessor on them. Run reorders graph.nodes
 * and records each node's output type. Compile returns null when the graph is invalid and writes
 * the reason into the messages of the nodes involved. The time-times-factor graph comes from
 * ScriptGraphTests.
 */
using System.Linq;
using GraphProcessor;
using Spaghet;
using UnityEngine;
using Xunit;

namespace Tests.Spaghet
{
    public class RealtimeGraphTests
    {
        [Fact]
        public void TheProcessorOrdersNodesByDependencyAndTypesEachNode()
        {
            var graph = ScriptGraphTests.TimeTimesFactorGraph(3f, out var output);
            // The helper adds the nodes in the order time, literal, multiply, output.
            var processor = new RealtimeGraphProcessor(graph);

            processor.Run();

            // After Run, graph.nodes is in evaluation order: multiply is third, after its two
            // inputs, and the output node is last.
            var order = graph.nodes.Select(n => n.GetType()).ToArray();
            Assert.Equal(typeof(OutputNode), order.Last());
            Assert.Equal(typeof(MultiplyNode), order[2]);
            var multiply = graph.nodes.OfType<MultiplyNode>().Single();
            Assert.Equal(SpaghetType.Float, multiply.LastOutputType);
            // The multiply node has three input ports, although only two are connected.
            Assert.Equal(3, multiply.inputPorts.Count);
            // A valid graph leaves no messages on its output.
            Assert.Empty(output.messages);
        }

        [Fact]
        public void AnInt3NodeIsTypedInt3AndSoIsWhatItFeeds()
        {
            var graph = RealtimeGraph.SpawnTmp(null);
            var int3 = graph.AddNode(BaseNode.CreateFromType<Int3Node>(Vector2.zero));
            var one = graph.AddNode(BaseNode.CreateFromType<IntNode>(Vector2.zero));
            var add = graph.AddNode(BaseNode.CreateFromType<AddNode>(Vector2.zero));
            // An Int3 added to an Int makes the add node Int3 as well, so types flow from inputs
            // to the node that consumes them.
            graph.Connect(add.GetPort("inputs", "0"), int3.GetPort("Output", null));
            graph.Connect(add.GetPort("inputs", "1"), one.GetPort("Output", null));

            new RealtimeGraphProcessor(graph).Run();

            Assert.Equal(SpaghetType.Int3, ((RealtimeNode)int3).LastOutputType);
            Assert.Equal(SpaghetType.Int3, ((RealtimeNode)add).LastOutputType);
        }

        [Fact]
        public void ASecondOutputNodeIsAMistakeTheCompilerReports()
        {
            var graph = ScriptGraphTests.TimeTimesFactorGraph(2f, out var output);
            // The extra output node is left unconnected. Compile then returns null, and both
            // output nodes carry the message.
            var extra = BaseNode.CreateFromType<OutputNode>(Vector2.zero);
            graph.AddNode(extra);

            var compiled = new RealtimeGraphProcessor(graph).Compile();

            Assert.Null(compiled);
            Assert.Contains("Multiple output nodes found. This is not allowed", output.messages);
            Assert.Contains("Multiple output nodes found. This is not allowed", extra.messages);
        }

        [Fact]
        public void AGraphWithoutAnOutputOrWithAMissingInputDoesNotCompile()
        {
            var graph = RealtimeGraph.SpawnTmp(null);
            // A graph with no output node fails, and the message lands on the node that is there.
            var time = graph.AddNode(BaseNode.CreateFromType<TimeNode>(Vector2.zero));
            Assert.Null(new RealtimeGraphProcessor(graph).Compile());
            Assert.Contains("No output node found", time.messages);

            var floor = (FloorNode)graph.AddNode(BaseNode.CreateFromType<FloorNode>(Vector2.zero));
            var output = BaseNode.CreateFromType<OutputNode>(Vector2.zero);
            output.ScriptOutputs.Add(new ScriptOutput { Kind = ScriptOutput.OutputKind.SetLightIntensity });
            graph.AddNode(output);
            // The floor node has no input of its own. The port is taken from outputPorts[0] by its
            // field name and identifier.
            graph.Connect(output.GetPort("Inputs", "0"), floor.GetPort(floor.outputPorts[0].fieldName, floor.outputPorts[0].portData.identifier));

            Assert.Null(new RealtimeGraphProcessor(graph).Compile());
            Assert.Contains("Missing required inputs", floor.messages);
        }

        [Fact]
        public void AnOutputFedTheWrongTypeIsReported()
        {
            var graph = RealtimeGraph.SpawnTmp(null);
            var time = graph.AddNode(BaseNode.CreateFromType<TimeNode>(Vector2.zero));
            var output = BaseNode.CreateFromType<OutputNode>(Vector2.zero);
            output.ScriptOutputs.Add(new ScriptOutput { Kind = ScriptOutput.OutputKind.SetPosition, Name = "Lid" });
            graph.AddNode(output);
            graph.Connect(output.GetPort("Inputs", "0"), time.GetPort("Output", null));

            // Time feeding a SetPosition output compiles.
            Assert.NotNull(new RealtimeGraphProcessor(graph).Compile());

            var intNode = graph.AddNode(BaseNode.CreateFromType<Int3Node>(Vector2.zero));
            // Switching to a light-intensity output and feeding it an Int3 through the same input
            // must fail. The message names the output by its behaviour and its Name, 'Lid'.
            output.ScriptOutputs[0].Kind = ScriptOutput.OutputKind.SetLightIntensity;
            graph.Connect(output.GetPort("Inputs", "0"), intNode.GetPort(intNode.outputPorts[0].fieldName, intNode.outputPorts[0].portData.identifier));

            Assert.Null(new RealtimeGraphProcessor(graph).Compile());
            Assert.Contains(output.messages, m => m.StartsWith("Invalid type ") && m.Contains("for 'Intensity for 'Lid''"));
        }
    }
}
