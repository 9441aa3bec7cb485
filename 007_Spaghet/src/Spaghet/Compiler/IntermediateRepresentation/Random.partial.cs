/*
 * Random-value nodes share one generic base that holds the input, the update mode and literal
 * Min/Max bounds, and that handles storage and address setup. The float and int subclasses add
 * only their Type and the op they compile to.
 */
using System;
using System.Collections.Generic;
using Spaghet.Compiler.Ops;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    public abstract class RandomVal<T> : IR where T : unmanaged
    {
        public Tuple<IR, int> Input;
        public RandomUpdateMode UpdateMode;
        public T Min;
        public T Max;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            // The slot size comes from the subclass's Type through TypeHelpers.GetSizeCode, so the
            // base needs no per-type switch.
            addresses.Add(stackAllocator.GetSlot(TypeHelpers.GetSizeCode(Type)));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }
    }

    public class RandomFloat : RandomVal<float>
    {
        public override SpaghetType Type => SpaghetType.Float;

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            // The literal Min and Max travel with the UpdateMode into the op, written after the
            // input has compiled.
            output.Write(Ops.RandomFloat.Op(Input.Item1.Destinations[Input.Item2], UpdateMode, Min, Max, Destinations[0]));
        }
    }

    public class RandomInt : RandomVal<int>
    {
        public override SpaghetType Type => SpaghetType.Int;

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.RandomInt.Op(Input.Item1.Destinations[Input.Item2], UpdateMode, Min, Max, Destinations[0]));
        }
    }
}
