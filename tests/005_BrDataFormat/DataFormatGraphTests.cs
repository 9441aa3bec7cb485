/*
 * Checks the data format graph: a start node leads to state nodes, and each state's menu entries
 * become output ports. The compute order follows those edges, and start nodes replace their
 * messages on every announcement. A menu packs into a blob-style buffer with overridable tokens
 * replaced and approval requests numbered. Only lowercase brace tokens count as overridable. Ports
 * are named by field name plus an identifier: "input"/"0" on a state, "output"/null on the start,
 * and "output" with the entry index on a state.
 */
using System.Collections.Generic;
using System.Linq;
using BrDataFormat;
using Bounce.Unmanaged;
using BSR;
using GraphProcessor;
using Unity.Collections;
using UnityEngine;
using Xunit;

namespace Tests.BrDataFormat
{
    public class DataFormatGraphTests
    {
        /// <summary>
        /// Builds an unattached state node with a name and menu entries; the caller adds it to a
        /// graph.
        /// </summary>
        static StateNode State(string name, params MenuEntry[] entries)
        {
            var node = BaseNode.CreateFromType<StateNode>(Vector2.zero);
            node.SetStateName(name);
            node.Menu.Entries.AddRange(entries);
            return node;
        }

        [Fact]
        public void TheGraphIsProcessedFromItsStartNodeThroughItsStates()
        {
            var graph = ScriptableObject.CreateInstance<DataFormatGraph>();
            var start = (StartNode)graph.AddNode(BaseNode.CreateFromType<StartNode>(Vector2.zero));
            var lobby = (StateNode)graph.AddNode(State("Lobby", new MenuEntry { Name = "Play" }, new MenuEntry { Name = "Quit" }));
            var game = (StateNode)graph.AddNode(State("Game"));
            // Connect takes the input port first and the output port second.
            graph.Connect(lobby.GetPort("input", "0"), start.GetPort("output", null));
            graph.Connect(game.GetPort("input", "0"), lobby.GetPort("output", "0"));

            // The compute order must be updated before nodes are processed in that order, so each
            // node runs after the node feeding it.
            var processor = new DataFormatGraphProcessor(graph);
            processor.UpdateComputeOrder();
            foreach (var node in graph.nodes.OrderBy(n => n.computeOrder))
                node.OnProcess();

            // The order follows the edges start, Lobby, Game, not the order the nodes were added.
            Assert.Equal(new[] { 0, 1, 2 }, new[] { start.computeOrder, lobby.computeOrder, game.computeOrder });
            Assert.Equal("Starting State", start.name);
            Assert.Equal("State[Lobby]", lobby.name);
            Assert.Same(lobby, start.outputPorts.Single().GetEdges().Single().inputNode);
            // Each menu entry gives one output port, named after the entry and listed in entry
            // order.
            Assert.Equal(new[] { "On 'Play'", "On 'Quit'" }, lobby.outputPorts.Select(p => p.portData.displayName));
            Assert.Same(game, lobby.outputPorts[0].GetEdges().Single().inputNode);
            // The Quit port has no edge, so that menu choice leads nowhere.
            Assert.Empty(lobby.outputPorts[1].GetEdges());
            Assert.Null(lobby.output);
        }

        [Fact]
        public void TheStartTakesOneEdgeAndAStateInputTakesMany()
        {
            var graph = ScriptableObject.CreateInstance<DataFormatGraph>();
            var start = (StartNode)graph.AddNode(BaseNode.CreateFromType<StartNode>(Vector2.zero));
            var first = (StateNode)graph.AddNode(State("First", new MenuEntry { Name = "Next" }));
            var second = (StateNode)graph.AddNode(State("Second", new MenuEntry { Name = "Back" }));
            graph.Connect(first.GetPort("input", "0"), start.GetPort("output", null));
            // Connecting the start a second time replaces its edge to First, because the start
            // output keeps a single edge.
            graph.Connect(second.GetPort("input", "0"), start.GetPort("output", null));
            graph.Connect(second.GetPort("input", "0"), first.GetPort("output", "0"));

            Assert.Same(second, start.outputPorts[0].GetEdges().Single().inputNode);
            // A state's input keeps every incoming edge, here one from the start and one from
            // First.
            Assert.Equal(2, second.inputPorts[0].GetEdges().Count);
        }

        [Fact]
        public void ErrorsAreAnnouncedAfreshEachTime()
        {
            var start = BaseNode.CreateFromType<StartNode>(Vector2.zero);

            // The first flag gives the duplicate error, the third the not-connected warning, and
            // the second flag the no-start error. Messages and their types are kept in parallel
            // lists.
            start.AnnounceErrors(true, false, true);
            Assert.Equal(new[] { "Duplicate start nodes found. There can only be one.", "Start node must be connected to a state node." }, start.messages);
            Assert.Equal(new[] { NodeMessageType.Error, NodeMessageType.Warning }, start.messageTypes);

            // Each call replaces the earlier messages, so only the no-start error remains.
            start.AnnounceErrors(false, true, false);
            Assert.Equal(new[] { "No start nodes found. There must be one." }, start.messages);
        }

        [Fact]
        public unsafe void AMenuPacksWithItsTokensReplacedAndApprovalIds()
        {
            var menu = new Menu();
            menu.Entries.Add(new MenuEntry { Name = "Greet {player}", RequiresGmApproval = true, RequestTitle = "Hi {player}" });
            menu.Entries.Add(new MenuEntry { Name = "Wave" });
            menu.Entries.Add(new MenuEntry { Name = "Kick {player}", RequiresGmApproval = true });
            // Override keys include the braces, so the token "{player}" becomes "Ann" wherever it
            // appears.
            var overrides = new Dictionary<string, string> { ["{player}"] = "Ann" };

            // Create hands back a ref to the packed root plus the builder that Pack writes
            // through.
            ref var packed = ref Builder<Menu.Packed>.Create(Allocator.Persistent, out var builder);
            // The id generator starts at 10. Only entries requiring GM approval draw an id, so the
            // first and third entries get 10 and 11 and the second gets -1.
            using var ids = new NativeIdGeneratorInt64(10, Allocator.Temp);
            menu.Pack(ref builder, ref packed, overrides, ids);
            using var bytes = new NativeList<byte>(512, Allocator.Temp);
            // CompleteRaw writes the finished bytes and reports where the root lies. A copy of the
            // bytes then backs the Root, which must be disposed.
            builder.CompleteRaw(bytes, out _, out var rootByte);
            var root = new Root<Menu.Packed>(bytes.ToArray(Allocator.Persistent), rootByte);
            try
            {
                ref var entries = ref root.TakeView().Value.Entries;
                Assert.Equal(3, entries.Length);
                Assert.Equal("Greet Ann", entries[0].Name.GetString());
                Assert.Equal("Hi Ann", entries[0].RequestTitle.GetString());
                Assert.Equal(10, entries[0].GmRequestId);
                Assert.Equal(-1, entries[1].GmRequestId);
                Assert.Equal(11, entries[2].GmRequestId);
                // An entry with no icon is packed with "Open" as its icon.
                Assert.Equal("Open", entries[1].Icon.GetString());
                // Tokens are replaced only in the packed copy; the source menu keeps its text.
                Assert.Equal("Greet {player}", menu.Entries[0].Name);
            }
            finally
            {
                root.Dispose();
            }
        }

        [Fact]
        public void OnlyLowercaseTokensAreOverridable()
        {
            // Only the Name and RequestMessage strings hold tokens that are collected; "{icon}" is
            // in Icon, which the expected set shows is not scanned.
            var entry = new MenuEntry { Name = "{player} meets {Boss}", Icon = "{icon}", RequestMessage = "{player} and {} and {a1}" };
            var tokens = new HashSet<string>();

            entry.AddOverridableStringsToSet(tokens);

            // "{Boss}" has a capital and "{a1}" a digit, so neither counts, while the empty "{}"
            // does. Both "{player}"s fold into one entry of the set, and ordering by length gives
            // a fixed order to compare.
            Assert.Equal(new[] { "{player}", "{}" }, tokens.OrderBy(t => t.Length).Reverse());
        }
    }
}
