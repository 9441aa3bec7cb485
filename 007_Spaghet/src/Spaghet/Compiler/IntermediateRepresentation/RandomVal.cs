/*
 * Defines two intermediate-representation nodes that emit a three-component random op, one for
 * floats and one for ints. Each compiles its input node first, then writes an op that reads the
 * chosen destination of that node and writes to its own first destination.
 */
using System;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    public class RandomFloat3 : RandomVal<float>
    {
        public override SpaghetType Type { get { return SpaghetType.Float3; } }

        protected override void CompileImpl(CodeWriter output)
        {
            // The input node is compiled first so that its op comes ahead of this one in the
            // output. Input.Item2 selects which of the input's destinations this op reads.
            Input.Item1.Compile(output);

            output.Write(
                Ops.RandomFloat3.Op(
                    Input.Item1.Destinations[Input.Item2],
                    UpdateMode,
                    Min,
                    Max,
                    Destinations[0]));
        }
    }

    public class RandomInt3 : RandomVal<int>
    {
        public override SpaghetType Type { get { return SpaghetType.Int3; } }

        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);

            output.Write(
                Ops.RandomInt3.Op(
                    Input.Item1.Destinations[Input.Item2],
                    UpdateMode,
                    Min,
                    Max,
                    Destinations[0]));
        }
    }
}
