/*
 * Builds script graphs and runs what they compile to, one frame at a time, in the VM.
 * TimeTimesFactorGraph wires time × factor into a light-intensity output, and RealtimeGraphTests
 * reuses it. RunFrame writes the frame's time into a fresh 64-byte globals buffer. It runs the
 * instructions with a new stack and a single-entry transform array, then returns that entry. The
 * tests check the compiled graph over two frames, and build AST trees directly to check operand
 * order and the ceiling of an int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GraphProcessor;
using Spaghet;
using Spaghet.Compiler;
using Spaghet.Compiler.AST;
using Spaghet.VM;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;
using Xunit;

namespace Tests.Spaghet
{
    public class ScriptGraphTests
    {
        /// <summary>
        /// time * factor into one light intensity output; the output drives light 0.
        /// </summary>
        internal static RealtimeGraph TimeTimesFactorGraph(float factor, out OutputNode output)
        {
            var graph = RealtimeGraph.SpawnTmp(null);
            var time = (TimeNode)graph.AddNode(BaseNode.CreateFromType<TimeNode>(Vector2.zero));
            var literal = BaseNode.CreateFromType<FloatNode>(Vector2.zero);
            literal.literal = factor;
            graph.AddNode(literal);
            var multiply = (MultiplyNode)graph.AddNode(BaseNode.CreateFromType<MultiplyNode>(Vector2.zero));
            output = BaseNode.CreateFromType<OutputNode>(Vector2.zero);
            // Resource index 0 is the one slot of the transform array that RunFrame reads back.
            output.ScriptOutputs.Add(new ScriptOutput { Kind = ScriptOutput.OutputKind.SetLightIntensity, Name = "Lamp", PrimaryResourceIndex = 0 });
            graph.AddNode(output);

            // The multiply node takes its inputs as "inputs" with ids "0" and "1" and gives its
            // result as "output" "0"; the light output takes it on "Inputs" "0".
            graph.Connect(multiply.GetPort("inputs", "0"), time.GetPort("Output", null));
            graph.Connect(multiply.GetPort("inputs", "1"), literal.GetPort("Output", null));
            graph.Connect(output.GetPort("Inputs", "0"), multiply.GetPort("output", "0"));
            return graph;
        }

        internal static unsafe ScriptTransform RunFrame(CompileResults compiled, float time)
        {
            using var globals = new NativeArray<byte>(64, Allocator.Temp);
            // The time is written at GlobalsHandler.TimeAddress, so that offset plus 4 bytes must
            // fit in the 64-byte buffer.
            UnsafeUtility.WriteArrayElement((byte*)globals.GetUnsafePtr() + GlobalsHandler.TimeAddress.Value, 0, time);
            // The stack is sized from the compiled StackSize plus 16 bytes.
            using var stack = new NativeArray<byte>(compiled.StackSize + 16, Allocator.Temp);
            using var transforms = new NativeArray<ScriptTransform>(1, Allocator.Temp);
            // Private state and resources stay default because these programs only read time and
            // set a light.
            var state = default(PrivateState);
            var resources = default(TsAsset.Packed);
            // fixed pins the managed instruction array, so its pointer stays valid for the whole
            // DispatchEval call.
            fixed (byte* instructions = compiled.Instructions)
            {
                var result = Eval.DispatchEval((byte*)stack.GetUnsafePtr(), default, ref state, ref resources, globals, 0,
                    default, transforms, instructions);
                // Any result other than Success fails the test before the transform is read.
                Assert.Equal(ExecutionResultCode.Success, result.ExecutionResultCode);
            }
            return transforms[0];
        }

        [Fact]
        public void TimeTimesTwoCompilesAndDrivesTheLightOverTwoFrames()
        {
            var graph = TimeTimesFactorGraph(2f, out _);
            var compiled = new RealtimeGraphProcessor(graph).Compile();

            Assert.NotNull(compiled);
            Assert.NotEmpty(compiled.Instructions);

            // The same compiled program runs twice with new buffers: 1.5 × 2 = 3 and 4 × 2 = 8.
            var first = RunFrame(compiled, 1.5f);
            var second = RunFrame(compiled, 4f);
            Assert.True(first.LightIntensitySet);
            Assert.Equal(3f, first.LightIntensity);
            Assert.Equal(8f, second.LightIntensity);
        }

        [Fact]
        public void SubtractAndDivideStartFromTheirFirstInput()
        {
            // Builds 5 op 2 by hand. Each edge is recorded both ways, in the operand's Output list
            // and in the Ins of the node that consumes it. The tree is lowered with GenIR,
            // compiled, and run once at time 0, and the light intensity is returned.
            float Lamp(Func<List<Tuple<AstNode<object>, int>>, List<AstNode<object>>, AstNode<object>> make)
            {
                var output = new Output<object>();
                var five = new Float<object> { Value = 5f, Output = new List<AstNode<object>>() };
                var two = new Float<object> { Value = 2f, Output = new List<AstNode<object>>() };
                var op = make(new() { Tuple.Create((AstNode<object>)five, 0), Tuple.Create((AstNode<object>)two, 0) }, new() { output });
                five.Output.Add(op);
                two.Output.Add(op);
                output.Ins.Add(Tuple.Create(op, 0));
                output.OutputBehaviours.Add(new ScriptOutput { Kind = ScriptOutput.OutputKind.SetLightIntensity, PrimaryResourceIndex = 0 });
                return RunFrame(Compiler.CompileTree(output.GenIR()), 0f).LightIntensity;
            }

            // 5 - 2 = 3 and 5 / 2 = 2.5, not -3 and 0.4, so the first input is the left operand.
            Assert.Equal(3f, Lamp((ins, uses) => new Subtract<object> { Ins = ins, Output = uses }));
            Assert.Equal(2.5f, Lamp((ins, uses) => new Divide<object> { Ins = ins, Output = uses }));
        }

        [Fact]
        public void TheCeilingOfAnIntIsThatInt()
        {
            var output = new Output<object>();
            var four = new Int<object> { Value = 4, Output = new List<AstNode<object>>() };
            // A Ceil over the Int literal 4 feeds the light, which must read exactly 4.
            var ceil = new Ceil<object> { Input = Tuple.Create((AstNode<object>)four, 0), Output = new List<AstNode<object>> { output } };
            four.Output.Add(ceil);
            output.Ins.Add(Tuple.Create((AstNode<object>)ceil, 0));
            output.OutputBehaviours.Add(new ScriptOutput { Kind = ScriptOutput.OutputKind.SetLightIntensity, PrimaryResourceIndex = 0 });

            Assert.Equal(4f, RunFrame(Compiler.CompileTree(output.GenIR()), 0f).LightIntensity);
        }
    }
}
