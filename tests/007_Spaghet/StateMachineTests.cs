/*
 * Compiles a two-state door graph with StateMachineGraphProcessor and packs the result into a
 * PlaceableData blob. It then drives the blob through StateMachineManager: menu choices are pushed
 * locally, state messages arrive from elsewhere, and a Mailbox collects outbound messages. A
 * choice is applied only when it names the script's current instruction index. A received state is
 * applied only when its script hash matches the placeable's. DoorGraph and PackDoor are reused by
 * the saved-state tests.
 */
using System.Collections.Generic;
using System.Linq;
using BrDataFormat;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Bounce.BlobAssets;
using GraphProcessor;
using Spaghet;
using Spaghet.Compiler;
using Spaghet.Runtime;
using Spaghet.VM;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using UnityEngine;
using Xunit;
using StartNode = Spaghet.StartNode;
using StateNode = Spaghet.StateNode;

namespace Tests.Spaghet
{
    public class StateMachineTests
    {
        /// <summary>
        /// Collects everything StepManager sends out, so a test can inspect it after the step.
        /// </summary>
        class Mailbox : ISpaghetMessageHandler
        {
            public readonly List<OutboundStateMessage> Sent = new List<OutboundStateMessage>();
            public void SendMail(NativeArray<OutboundStateMessage> messages) => Sent.AddRange(messages.ToArray());
        }

        /// <summary>
        /// Each button becomes a menu entry on the state node, in the order given.
        /// </summary>
        static StateNode State(string name, params string[] buttons)
        {
            var node = BaseNode.CreateFromType<StateNode>(Vector2.zero);
            node.SetStateName(name);
            foreach (var button in buttons)
                node.Menu.Entries.Add(new MenuEntry { Name = button });
            return node;
        }

        /// <summary>
        /// A door: Closed (button Open) and Opened (button Close), starting Closed.
        /// </summary>
        internal static StateMachineGraph DoorGraph()
        {
            var graph = ScriptableObject.CreateInstance<StateMachineGraph>();
            var start = (StartNode)graph.AddNode(BaseNode.CreateFromType<StartNode>(Vector2.zero));
            var closed = (StateNode)graph.AddNode(State("Closed", "Open"));
            var opened = (StateNode)graph.AddNode(State("Opened", "Close"));
            // Start leads into Closed, Closed's output "0" into Opened, and Opened's output "0"
            // back into Closed, so the two states form a loop.
            graph.Connect(closed.GetPort("input", "0"), start.GetPort("output", null));
            graph.Connect(opened.GetPort("input", "0"), closed.GetPort("output", "0"));
            graph.Connect(closed.GetPort("input", "0"), opened.GetPort("output", "0"));
            return graph;
        }

        /// <summary>
        /// The door as the board's placeable record: a PlaceableData blob whose state machine
        /// script holds the door graph's compiled script and its hash.
        /// </summary>
        internal static BlobAssetReference<PlaceableData> PackDoor(StateMachineGraph graph)
        {
            // Only the compiled script is used; Compile's menus and states are dropped here.
            var (compiled, _, _) = new StateMachineGraphProcessor(graph).Compile();
            using var builder = new BlobBuilder(Allocator.Temp);
            ref var placeable = ref builder.ConstructRoot<PlaceableData>();
            placeable.Id = ContentAddressTests.ContentId.Value;
            placeable.Kind = PlaceableKind.Prop;
            ref var script = ref builder.Allocate(ref placeable.StateMachineScript);
            script.Compiled.StackSize = compiled.StackSize;
            script.Compiled.StartingOpIndex = compiled.StartingOpIndex;
            script.Compiled.StartingOpByteOffset = compiled.StartingOpByteOffset;
            script.Compiled.StartingStateCode = compiled.StartingStateCode;
            // The instructions are copied element by element into blob memory, so the blob holds
            // its own copy instead of pointing at the managed array.
            var instructions = builder.Allocate(ref script.Compiled.Instructions, compiled.Instructions.Length);
            for (int i = 0; i < compiled.Instructions.Length; i++)
                instructions[i] = compiled.Instructions[i];
            // The menus array is allocated with zero length, so it exists but is empty.
            builder.Allocate(ref script.Menus, 0);
            // The hash is computed from the same compiled script stored above. Received messages
            // and saved states are later checked against this value.
            script.ScriptHash = ScriptHash.HashSpaghetScript(compiled);
            // The blob is persistent, and every caller disposes the returned reference when done.
            return builder.CreateBlobAssetReference<PlaceableData>(Allocator.Persistent);
        }

        [Fact]
        public void TheDoorGraphCompilesToOneStatePerStateNode()
        {
            var (compiled, menus, states) = new StateMachineGraphProcessor(DoorGraph()).Compile();

            Assert.NotNull(compiled);
            // There is one state per StateNode, in the order Closed then Opened. Closed, the state
            // Start leads into, has code 0.
            Assert.Equal(new[] { "Closed", "Opened" }, System.Array.ConvertAll(states, s => s.StateName));
            Assert.Equal("Open", menus[0].Entries[0].Name);
            Assert.Equal(0, compiled.StartingStateCode);
        }

        [Fact]
        public void AMenuChoiceMovesTheScriptToTheNextStateAndIsSentOut()
        {
            var root = PackDoor(DoorGraph());
            var view = root.TakeView();
            Assert.True(view.Value.StateMachineScript.Value.HasStateMachineScript);
            var manager = new StateMachineManager(new short3(1, 2, 3));
            var globals = new StateMachineSharedGlobals(Allocator.Persistent);
            try
            {
                // A new slot starts in the starting state, code 0, yielded and waiting for input.
                int index = manager.RequestStateSlot(7, view, default);
                manager.GetInternalState(out var states, out _, out _);
                var before = states[index];
                Assert.Equal(0, before.ExecutionState.ExecutionStateCode);
                Assert.Equal(ExecutionResultCode.Yielded, before.ExecutionState.ExecutionResultCode);

                // Shared time is set to 5 before the step, and the transition records that value
                // as LocalTimeStartTime.
                StateMachineSharedGlobals.WriteGlobals(globals.Globals, 5f);
                // The choice names the script's current InstructionIndex and menu entry 0,
                // Closed's Open button. The step follows it to Opened, code 1.
                manager.PushMessage(LocalMessageToScript.CreateMenuChoice(before.ScriptId, before.ExecutionState.InstructionIndex, 0));
                var mailbox = new Mailbox();
                manager.StepManager(mailbox, globals);

                Assert.True(manager.TryGetState(before.ScriptId, out var after));
                Assert.Equal(1, after.ExecutionState.ExecutionStateCode);
                Assert.Equal(5f, after.LocalTimeStartTime);
                // Exactly one outbound message announces the new state. It asks receivers to reset
                // local time and carries the script hash they match against.
                var sent = Assert.Single(mailbox.Sent);
                Assert.Equal(1, sent.Message.ExecutionStateCode);
                Assert.True(sent.ResetLocalTime);
                Assert.True(sent.Message.QualifiedScriptId.ScriptId == before.ScriptId);
                Assert.True(sent.ScriptHash.Equals(view.Value.StateMachineScript.Value.ScriptHash));
            }
            finally
            {
                manager.Dispose();
                globals.Dispose();
                root.Dispose();
            }
        }

        [Fact]
        public void AStaleMenuChoiceChangesNothing()
        {
            var root = PackDoor(DoorGraph());
            var manager = new StateMachineManager(default);
            var globals = new StateMachineSharedGlobals(Allocator.Persistent);
            try
            {
                int index = manager.RequestStateSlot(7, root.TakeView(), default);
                manager.GetInternalState(out var states, out _, out _);
                var before = states[index];

                // Pointing one past the current instruction index makes the choice out of date, so
                // the step ignores it and sends nothing.
                manager.PushMessage(LocalMessageToScript.CreateMenuChoice(before.ScriptId, (ushort)(before.ExecutionState.InstructionIndex + 1), 0));
                var mailbox = new Mailbox();
                manager.StepManager(mailbox, globals);

                Assert.True(manager.TryGetState(before.ScriptId, out var after));
                Assert.Equal(0, after.ExecutionState.ExecutionStateCode);
                Assert.Empty(mailbox.Sent);
            }
            finally
            {
                manager.Dispose();
                globals.Dispose();
                root.Dispose();
            }
        }

        [Fact]
        public void AReceivedStateIsAppliedOnlyWhenItsScriptHashMatches()
        {
            var root = PackDoor(DoorGraph());
            var manager = new StateMachineManager(default);
            try
            {
                var view = root.TakeView();
                int index = manager.RequestStateSlot(7, view, default);
                manager.GetInternalState(out var states, out _, out _);
                var id = states[index].ScriptId;
                var hash = view.Value.StateMachineScript.Value.ScriptHash;

                // The right script id with a foreign hash is refused. So is the right hash for an
                // id the manager never handed out.
                var stranger = new StateMessageV6(id, new ScriptHash(1, 2, 3, 4), default, 0, 9, 1, 0, 0, 0, 0);
                Assert.False(manager.ReceiveMessage(stranger, false));
                var unknown = new StateMessageV6(new UniqueScriptId(99, 99), hash, default, 0, 9, 1, 0, 0, 0, 0);
                Assert.False(manager.ReceiveMessage(unknown, false));

                // Read back below: state code 1, instruction index 9, and 42 landing in _a.
                var matching = new StateMessageV6(id, hash, default, 12, 9, 1, 42, 0, 0, 0);
                Assert.True(manager.ReceiveMessage(matching, false));
                Assert.True(manager.TryGetState(id, out var after));
                Assert.Equal(1, after.ExecutionState.ExecutionStateCode);
                Assert.Equal(9, after.ExecutionState.InstructionIndex);
                Assert.Equal(42ul, after._a);
            }
            finally
            {
                manager.Dispose();
                root.Dispose();
            }
        }

        [Fact]
        public void AGraphWithoutAStartNodeDoesNotCompileAndSaysWhy()
        {
            var graph = ScriptableObject.CreateInstance<StateMachineGraph>();
            var only = (StateNode)graph.AddNode(State("Alone"));

            var (compiled, menus, states) = new StateMachineGraphProcessor(graph).Compile();

            Assert.Null(compiled);
            Assert.Null(menus);
            // The error is attached to the graph's only node.
            Assert.Contains("No start nodes found. There must be one.", only.messages);
        }

        [Fact]
        public unsafe void AStateMayRunMoreAssetScriptsThanTheGraphHasStates()
        {
            var graph = DoorGraph();
            var opened = graph.nodes.OfType<StateNode>().Single(n => n.StateName == "Opened");
            // Three asset scripts go to the Opened state, more than the graph's two states.
            var scripts = new List<PendingAssetScriptId> { new(0, default), new(1, default), new(2, default) };
            ref var placeable = ref BSR.Builder<PlaceableDataV0>.Create(Allocator.Temp, out var builder);
            PlaceableDataV0.Construct(ref builder, ref placeable, ContentAddressTests.ContentId, "Door", ContentAddressTests.Address(), PlaceableKind.Prop, 0,
                default, default, new Bounds[0], new Vector3[0], new ContentLoaderData[0], graph, new() { [opened] = scripts }, null, new(), false);

            // CompleteRaw returns the packed bytes and the offset of the root struct within them.
            // AsRef views the struct in place at that offset.
            using var blob = builder.CompleteRaw(Allocator.Temp, out uint root);
            ref var packed = ref UnsafeUtility.AsRef<PlaceableDataV0>((byte*)blob.GetUnsafePtr() + root);
            // All three asset indices survive packing, in order.
            Assert.Equal(new byte[] { 0, 1, 2 }, packed.StateMachineTargetScriptIndices.ToArray().Select(s => s.AssetIndex));
        }
    }
}
