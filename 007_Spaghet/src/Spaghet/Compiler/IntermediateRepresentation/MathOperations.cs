/*
 * Defines the arithmetic nodes. The add, subtract, multiply and divide nodes leave storage,
 * address conversion and compilation to MultiArgOpNode. Each supplies only the result type, the
 * result slot size and, through GetOp, an op built from the input count and the destination. The
 * Abs nodes take one input, reserve one slot of their value's width and compile the input before
 * their op. MinMaxInt takes two inputs and reserves two V32 result slots, so one node yields two
 * values that consumers select by destination index.
 */
using System;
using System.Collections.Generic;
using Spaghet.Compiler.Ops;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    /// <summary>Adds 2+ inputs together.</summary>
    public class AddInts : MultiArgOpNode<AddNInts>
    {
        /// <summary>
        /// The base receives the reported type and the size for the result slot: V32 for the 32-bit
        /// Int and Float nodes, and V128 for the 96-bit Int3 and Float3 nodes below.
        /// </summary>
        public AddInts() : base(SpaghetType.Int, SizeCode.V32) { }
        
        /// <summary>
        /// Only Inputs.Count and the destination go into the op, so the op is sized to the input
        /// count: 3 for a + b + c, 5 for five inputs. Every arithmetic node below builds its op the
        /// same way.
        /// </summary>
        protected override AddNInts GetOp() => AddNInts.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Adds 2+ inputs together.</summary>
    public class AddFloats : MultiArgOpNode<AddNFloats>
    {
        public AddFloats() : base(SpaghetType.Float, SizeCode.V32) { }
        
        protected override AddNFloats GetOp() => AddNFloats.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Adds 2+ inputs together.</summary>
    public class AddInt3s : MultiArgOpNode<AddNInt3s>
    {
        public AddInt3s() : base(SpaghetType.Int3, SizeCode.V128) { }
        
        protected override AddNInt3s GetOp() => AddNInt3s.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Adds 2+ inputs together.</summary>
    public class AddFloat3s : MultiArgOpNode<AddNFloat3s>
    {
        public AddFloat3s() : base(SpaghetType.Float3, SizeCode.V128) { }
        
        protected override AddNFloat3s GetOp() => AddNFloat3s.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Subtracts 2+ inputs.</summary>
    public class SubtractInts : MultiArgOpNode<SubtractNInts>
    {
        public SubtractInts() : base(SpaghetType.Int, SizeCode.V32) { }
        
        protected override SubtractNInts GetOp() => SubtractNInts.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Subtracts 2+ inputs.</summary>
    public class SubtractFloats : MultiArgOpNode<SubtractNFloats>
    {
        public SubtractFloats() : base(SpaghetType.Float, SizeCode.V32) { }
        
        protected override SubtractNFloats GetOp() => SubtractNFloats.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Subtracts 2+ inputs.</summary>
    public class SubtractInt3s : MultiArgOpNode<SubtractNInt3s>
    {
        public SubtractInt3s() : base(SpaghetType.Int3, SizeCode.V128) { }
        
        protected override SubtractNInt3s GetOp() => SubtractNInt3s.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Subtracts 2+ inputs.</summary>
    public class SubtractFloat3s : MultiArgOpNode<SubtractNFloat3s>
    {
        public SubtractFloat3s() : base(SpaghetType.Float3, SizeCode.V128) { }
        
        protected override SubtractNFloat3s GetOp() => SubtractNFloat3s.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Multiplies 2+ inputs together.</summary>
    public class MultiplyInts : MultiArgOpNode<MultiplyNInts>
    {
        public MultiplyInts() : base(SpaghetType.Int, SizeCode.V32) { }
        
        protected override MultiplyNInts GetOp() => MultiplyNInts.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Multiplies 2+ inputs together.</summary>
    public class MultiplyFloats : MultiArgOpNode<MultiplyNFloats>
    {
        public MultiplyFloats() : base(SpaghetType.Float, SizeCode.V32) { }
        
        protected override MultiplyNFloats GetOp() => MultiplyNFloats.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Multiplies 2+ inputs together.</summary>
    public class MultiplyInt3s : MultiArgOpNode<MultiplyNInt3s>
    {
        public MultiplyInt3s() : base(SpaghetType.Int3, SizeCode.V128) { }
        
        protected override MultiplyNInt3s GetOp() => MultiplyNInt3s.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Multiplies 2+ inputs together.</summary>
    public class MultiplyFloat3s : MultiArgOpNode<MultiplyNFloat3s>
    {
        public MultiplyFloat3s() : base(SpaghetType.Float3, SizeCode.V128) { }
        
        protected override MultiplyNFloat3s GetOp() => MultiplyNFloat3s.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Divides 2+ inputs.</summary>
    public class DivideFloats : MultiArgOpNode<DivideNFloats>
    {
        public DivideFloats() : base(SpaghetType.Float, SizeCode.V32) { }
        
        protected override DivideNFloats GetOp() => DivideNFloats.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Divides 2+ inputs.</summary>
    public class DivideFloat3s : MultiArgOpNode<DivideNFloat3s>
    {
        public DivideFloat3s() : base(SpaghetType.Float3, SizeCode.V128) { }
        
        protected override DivideNFloat3s GetOp() => DivideNFloat3s.Op(Inputs.Count, Destinations[0]);
    }

    /// <summary>Takes the absolute value of an integer.</summary>
    public class AbsInt : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Int;
            
        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            // Input storage is set up before this node's own V32 slot, the same order every
            // single-input node in this file uses.
            Input.Item1.SetupStorage(stackAllocator);
            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }
        
        protected override void ConvertAddressesImpl((uint stack, uint global) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }
        
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            // The op is written as Ops.AbsInt because, inside this class, the bare name AbsInt
            // binds to this IR class itself. The same holds for the other Abs nodes and MinMaxInt.
            output.Write(Ops.AbsInt.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>Takes the absolute value of a float.</summary>
    public class AbsFloat : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float;
        
        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);
            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }
        
        protected override void ConvertAddressesImpl((uint stack, uint global) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }
        
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.AbsFloat.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>Takes the absolute value of an integer3.</summary>
    public class AbsInt3 : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Int3;
        
        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);
            // The absolute value of an Int3 keeps the V128 width of its three-component input.
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }
        
        protected override void ConvertAddressesImpl((uint stack, uint global) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }
        
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.AbsInt3.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>Takes the absolute value of a float3.</summary>
    public class AbsFloat3 : IR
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
            output.Write(Ops.AbsFloat3.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>Finds the minimum and maximum of two ints in one pass.</summary>
    public class MinMaxInt : IR
    {
        /// <summary>
        /// The two operands; each Item2 selects which of its source node's destinations is read.
        /// </summary>
        public Tuple<IR, int> Input0;
        public Tuple<IR, int> Input1;

        /// <summary>
        /// Type reports Int for the node as a whole even though it has two results, each held in
        /// its own 32-bit slot.
        /// </summary>
        public override SpaghetType Type => SpaghetType.Int;
        
        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input0.Item1.SetupStorage(stackAllocator);
            Input1.Item1.SetupStorage(stackAllocator);
            // One V32 slot per result. CompileImpl passes Destinations[0] and Destinations[1] to
            // the op in that order, and a consumer picks one with Item2 set to 0 or 1 in its input
            // tuple.
            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }
        
        protected override void ConvertAddressesImpl((uint stack, uint global) offsets, HashSet<IR> visited)
        {
            Input0.Item1.ConvertAddresses(offsets, visited);
            Input1.Item1.ConvertAddresses(offsets, visited);
        }
        
        protected override void CompileImpl(CodeWriter output)
        {
            // Input0 is compiled before Input1, so their ops appear in that order ahead of the
            // MinMaxInt op.
            Input0.Item1.Compile(output);
            Input1.Item1.Compile(output);
            output.Write(Ops.MinMaxInt.Op(Input0.Item1.Destinations[Input0.Item2], Input1.Item1.Destinations[Input1.Item2], Destinations[0], Destinations[1]));
        }
    }
}
