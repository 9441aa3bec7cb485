/*
 * Defines single-input nodes that widen or convert a value. Every node follows the same order. It
 * sets up the input's storage and then reserves its own result slot: V128 for three-component
 * results and V32 for IntToFloat. It forwards address conversion to the input, and compiles the
 * input before emitting its one op, which names the input's selected destination as source and its
 * own as target. IntToInt3 and FloatToFloat3 emit the same PackV32IntoV128 op, so only their
 * reported Type tells them apart.
 */
using System;
using System.Collections.Generic;
using Spaghet.Compiler.Ops;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    /// <summary>Composes an Int input into an Int3 value.</summary>
    public class IntToInt3 : IR
    {
        /// <summary>
        /// Item1 is the source node and Item2 picks which of its Destinations to read; an Item2
        /// past the end of that node's destinations makes indexing throw at compile time.
        /// </summary>
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Int3;
        
        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            // The input is set up before this node asks the allocator for its own slot, so the
            // input's storage is requested first.
            Input.Item1.SetupStorage(stackAllocator);
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }
        
        protected override void ConvertAddressesImpl((uint stack, uint global) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }
        
        protected override void CompileImpl(CodeWriter output)
        {
            // Compiling the input first puts its op ahead of the pack in the output, so the source
            // slot is filled before the pack reads it.
            Input.Item1.Compile(output);
            output.Write(PackV32IntoV128.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>Composes a Float input into a Float3 value.</summary>
    public class FloatToFloat3 : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }
        
        protected override void ConvertAddressesImpl((uint stack, uint global) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }
        
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(PackV32IntoV128.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>Converts an Int3 input into a Float3 value.</summary>
    public class Int3ToFloat3 : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float3;
        
        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }
        
        protected override void ConvertAddressesImpl((uint stack, uint global) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }
        
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            // Unlike the widening nodes above, this emits a dedicated conversion op, and the
            // result keeps the V128 size of a three-component value.
            output.Write(ConvertInt3ToFloat3.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>Converts an Int input into a Float value.</summary>
    public class IntToFloat : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float;
        
        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);
            // The float result is 32 bits like the int it comes from, so a V32 slot is enough.
            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }
        
        protected override void ConvertAddressesImpl((uint stack, uint global) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }
        
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(ConvertIntToFloat.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }
}
