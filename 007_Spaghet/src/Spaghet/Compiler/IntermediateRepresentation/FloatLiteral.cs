/*
 * Defines constant nodes for the four scalar and vector types. None of them has inputs. Each
 * reserves one stack slot sized to its value: V32 for the 32-bit int and float, and V128 for int3
 * and float3. Each compiles to one literal op that carries the converted Value and
 * Destinations[0].
 */
using System.Collections.Generic;
using Spaghet.Compiler.Ops;
using Unity.Mathematics;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    /// <summary>Stores a Float value in memory.</summary>
    public class FloatLiteral : IR
    {
        public float Value;

        public override SpaghetType Type => SpaghetType.Float;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        protected override void CompileImpl(CodeWriter output)
        {
            // Value reaches the op through an explicit cast to V32, so one Literal32 op serves
            // both float and int constants; only the cast and the reported Type differ.
            output.Write(Literal32.Op((V32) Value, Destinations[0]));
        }
    }

    /// <summary>Stores an Int value in memory.</summary>
    public class IntLiteral : IR
    {
        public int Value;

        public override SpaghetType Type => SpaghetType.Int;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        protected override void CompileImpl(CodeWriter output)
        {
            output.Write(Literal32.Op((V32) Value, Destinations[0]));
        }
    }

    /// <summary>Stores a Float3 value in memory.</summary>
    public class Float3Literal : IR
    {
        public float3 Value;

        public override SpaghetType Type => SpaghetType.Float3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            // A float3 needs 3 x 32 = 96 bits, so it takes the 128-bit slot size rather than V32;
            // Int3Literal does the same.
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        protected override void CompileImpl(CodeWriter output)
        {
            // Literal128 is the 128-bit counterpart of Literal32, taking the value cast to V128
            // and the node's own destination.
            output.Write(Literal128.Op((V128) Value, Destinations[0]));
        }
    }

    /// <summary>Stores an Int3 value in memory.</summary>
    public class Int3Literal : IR
    {
        public int3 Value;

        public override SpaghetType Type => SpaghetType.Int3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        protected override void CompileImpl(CodeWriter output)
        {
            output.Write(Literal128.Op((V128) Value, Destinations[0]));
        }
    }
}
