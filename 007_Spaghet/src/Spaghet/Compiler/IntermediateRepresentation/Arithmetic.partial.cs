/*
 * Builds graph nodes that each take two inputs and produce two results, for Float, Int3 and Float3
 * values. All three classes run the same three passes in the same way. SetupStorage first sets up
 * both inputs and then takes two V128 slots for this node's own results. ConvertAddresses passes
 * the same offsets and visited set on to both inputs. Compile emits both inputs' code before
 * writing this node's op. An input is a pair: the producing node, and the index of the entry in
 * that node's Destinations to read. The op therefore receives the two source slots followed by
 * Destinations[0] and Destinations[1].
 */
using System;
using System.Collections.Generic;
using Spaghet.Compiler.Ops;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    /// <summary>
    /// Float variant, yet both of its results are given V128 slots, the same size the Int3 and
    /// Float3 variants use.
    /// </summary>
    public class MinMaxFloat : IR
    {
        /// <summary>
        /// Item1 is the producing node and Item2 picks which of its Destinations feeds this node;
        /// Input0 is the op's first source and Input1 its second.
        /// </summary>
        public Tuple<IR, int> Input0;
        public Tuple<IR, int> Input1;

        public override SpaghetType Type => SpaghetType.Float;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input0.Item1.SetupStorage(stackAllocator);
            Input1.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128)); // Result 0
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128)); // Result 1
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input0.Item1.ConvertAddresses(offsets, visited);
            Input1.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input0.Item1.Compile(output);
            Input1.Item1.Compile(output);
            // The sources are read only after both inputs have compiled, so their ops come before
            // this one in the output.
            output.Write(Ops.MinMaxFloat.Op(Input0.Item1.Destinations[Input0.Item2], Input1.Item1.Destinations[Input1.Item2], Destinations[0], Destinations[1]));
        }
    }

    /// <summary>
    /// Int3 variant. Its two results each take a V128 slot.
    /// </summary>
    public class MinMaxInt3 : IR
    {
        public Tuple<IR, int> Input0;
        public Tuple<IR, int> Input1;

        public override SpaghetType Type => SpaghetType.Int3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input0.Item1.SetupStorage(stackAllocator);
            Input1.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128)); // Result 0
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128)); // Result 1
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input0.Item1.ConvertAddresses(offsets, visited);
            Input1.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input0.Item1.Compile(output);
            Input1.Item1.Compile(output);
            output.Write(Ops.MinMaxInt3.Op(Input0.Item1.Destinations[Input0.Item2], Input1.Item1.Destinations[Input1.Item2], Destinations[0], Destinations[1]));
        }
    }

    /// <summary>
    /// Float3 variant, laid out the same as the Int3 one and differing only in its Type and the op
    /// it writes.
    /// </summary>
    public class MinMaxFloat3 : IR
    {
        public Tuple<IR, int> Input0;
        public Tuple<IR, int> Input1;

        public override SpaghetType Type => SpaghetType.Float3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input0.Item1.SetupStorage(stackAllocator);
            Input1.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128)); // Result 0
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128)); // Result 1
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input0.Item1.ConvertAddresses(offsets, visited);
            Input1.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input0.Item1.Compile(output);
            Input1.Item1.Compile(output);
            output.Write(Ops.MinMaxFloat3.Op(Input0.Item1.Destinations[Input0.Item2], Input1.Item1.Destinations[Input1.Item2], Destinations[0], Destinations[1]));
        }
    }
}
