/*
 * Builds the function nodes of the intermediate graph: sine/cosine pairs, ceil, floor, round,
 * clamp, remap, threshold, length, curve sampling, wrap and a passthrough copy, most of them in a
 * scalar and a three-wide form. Each node follows the same three-pass pattern. SetupStorage sets
 * up its inputs first and then reserves result slots, V32 for scalar results and V128 for
 * three-wide ones. ConvertAddresses passes the same offsets and visited set to each input, and
 * Compile emits each input's code before writing one op that names the inputs' chosen Destinations
 * and its own. Inputs are visited in the same field order in all three passes, and that order is
 * also the op's argument order.
 */
using System;
using System.Collections.Generic;
using Spaghet.Compiler.Ops;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    /// <summary>
    /// Produces two scalar results from one input, so it reserves two V32 slots instead of one.
    /// </summary>
    public class SinCosFloat : IR
    {
        /// <summary>
        /// Item1 is the producing node and Item2 the index into that node's Destinations; for
        /// example, a pair of a SinCosFloat node and 1 reads that node's second result slot.
        /// </summary>
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            // One V32 slot for each of the two results the op writes, appended in the same order
            // as Destinations[0] and Destinations[1] are used below.
            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            // The input is compiled first so that its op is already in the output when this op
            // reads its slot.
            Input.Item1.Compile(output);
            output.Write(Ops.SinCosFloat.Op(Input.Item1.Destinations[Input.Item2], Destinations[0], Destinations[1]));
        }
    }

    /// <summary>
    /// Three-wide counterpart of SinCosFloat, with the same two-result shape but with each result
    /// in a V128 slot.
    /// </summary>
    public class SinCosFloat3 : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.SinCosFloat3.Op(Input.Item1.Destinations[Input.Item2], Destinations[0], Destinations[1]));
        }
    }

    /// <summary>
    /// Declares its result Type as Int rather than Float, so nodes that read Type, such as
    /// PassthroughValue, treat its output as an integer; the single V32 slot fits either scalar
    /// kind.
    /// </summary>
    public class CeilFloat : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Int;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.CeilFloat.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Three-wide ceil whose result Type is Int3, held in one V128 slot.
    /// </summary>
    public class CeilFloat3 : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Int3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.CeilFloat3.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Same shape as CeilFloat, with an Int result in a V32 slot; only the op written differs.
    /// </summary>
    public class FloorFloat : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Int;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.FloorFloat.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Same shape as CeilFloat3, with an Int3 result in a V128 slot.
    /// </summary>
    public class FloorFloat3 : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Int3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.FloorFloat3.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Copies one input's value into a slot of its own. Its Type follows the input node rather than
    /// being fixed, so one class serves all four value kinds.
    /// </summary>
    public class PassthroughValue : IR
    {
        public Tuple<IR, int> Input;

        /// <summary>
        /// Reads the Type of the whole input node, not of the specific output picked by Item2.
        /// </summary>
        public override SpaghetType Type => Input.Item1.Type;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            // Slot size follows the input's type: an Int or Float input gets a V32 slot and an
            // Int3 or Float3 input a V128 slot. Any other type throws, after the input's own
            // storage has already been set up.
            switch (Input.Item1.Type)
            {
                case SpaghetType.Int:
                case SpaghetType.Float:
                    addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
                    break;

                case SpaghetType.Int3:
                case SpaghetType.Float3:
                    addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
                    break;

                default:
                    throw new Exception("Invalid input type for PassthroughValue. This should have been caught earlier");
            }
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.PassthroughValue.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Unlike ceil and floor, rounding keeps the Float type for its V32 result.
    /// </summary>
    public class RoundFloat : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.RoundFloat.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Three-wide round that keeps the Float3 type, in one V128 slot.
    /// </summary>
    public class RoundFloat3 : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.RoundFloat3.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// The bounds are input nodes rather than literal floats, so other graph nodes can compute
    /// them; compare WrapFloat, whose bounds are fixed numbers.
    /// </summary>
    public class ClampFloat : IR
    {
        public Tuple<IR, int> Min;
        public Tuple<IR, int> Max;
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            // Min, then Max, then Input: every pass uses this order, and the op takes its
            // arguments in it too.
            Min.Item1.SetupStorage(stackAllocator);
            Max.Item1.SetupStorage(stackAllocator);
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Min.Item1.ConvertAddresses(offsets, visited);
            Max.Item1.ConvertAddresses(offsets, visited);
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Min.Item1.Compile(output);
            Max.Item1.Compile(output);
            Input.Item1.Compile(output);
            // Op arguments are the min slot, the max slot, the input slot and finally the single
            // result slot.
            output.Write(Ops.ClampFloat.Op(Min.Item1.Destinations[Min.Item2], Max.Item1.Destinations[Max.Item2], Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Three-wide clamp; each of the three input nodes is expected to feed a three-wide value into
    /// the one V128 result.
    /// </summary>
    public class ClampFloat3 : IR
    {
        public Tuple<IR, int> Min;
        public Tuple<IR, int> Max;
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Min.Item1.SetupStorage(stackAllocator);
            Max.Item1.SetupStorage(stackAllocator);
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Min.Item1.ConvertAddresses(offsets, visited);
            Max.Item1.ConvertAddresses(offsets, visited);
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Min.Item1.Compile(output);
            Max.Item1.Compile(output);
            Input.Item1.Compile(output);
            output.Write(Ops.ClampFloat3.Op(Min.Item1.Destinations[Min.Item2], Max.Item1.Destinations[Max.Item2], Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Five inputs: the two ends of the source range, the two ends of the target range, and the
    /// value to map. All five are set up, converted and compiled in field order before the op
    /// writes one V32 result.
    /// </summary>
    public class RemapFloat : IR
    {
        public Tuple<IR, int> InputRangeMin;
        public Tuple<IR, int> InputRangeMax;
        public Tuple<IR, int> OutputRangeMin;
        public Tuple<IR, int> OutputRangeMax;
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            InputRangeMin.Item1.SetupStorage(stackAllocator);
            InputRangeMax.Item1.SetupStorage(stackAllocator);
            OutputRangeMin.Item1.SetupStorage(stackAllocator);
            OutputRangeMax.Item1.SetupStorage(stackAllocator);
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            InputRangeMin.Item1.ConvertAddresses(offsets, visited);
            InputRangeMax.Item1.ConvertAddresses(offsets, visited);
            OutputRangeMin.Item1.ConvertAddresses(offsets, visited);
            OutputRangeMax.Item1.ConvertAddresses(offsets, visited);
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            InputRangeMin.Item1.Compile(output);
            InputRangeMax.Item1.Compile(output);
            OutputRangeMin.Item1.Compile(output);
            OutputRangeMax.Item1.Compile(output);
            Input.Item1.Compile(output);
            output.Write(Ops.RemapFloat.Op(InputRangeMin.Item1.Destinations[InputRangeMin.Item2], InputRangeMax.Item1.Destinations[InputRangeMax.Item2], OutputRangeMin.Item1.Destinations[OutputRangeMin.Item2], OutputRangeMax.Item1.Destinations[OutputRangeMax.Item2], Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Three-wide remap with the same five inputs and order as RemapFloat, writing one V128 result.
    /// </summary>
    public class RemapFloat3 : IR
    {
        public Tuple<IR, int> InputRangeMin;
        public Tuple<IR, int> InputRangeMax;
        public Tuple<IR, int> OutputRangeMin;
        public Tuple<IR, int> OutputRangeMax;
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            InputRangeMin.Item1.SetupStorage(stackAllocator);
            InputRangeMax.Item1.SetupStorage(stackAllocator);
            OutputRangeMin.Item1.SetupStorage(stackAllocator);
            OutputRangeMax.Item1.SetupStorage(stackAllocator);
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            InputRangeMin.Item1.ConvertAddresses(offsets, visited);
            InputRangeMax.Item1.ConvertAddresses(offsets, visited);
            OutputRangeMin.Item1.ConvertAddresses(offsets, visited);
            OutputRangeMax.Item1.ConvertAddresses(offsets, visited);
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            InputRangeMin.Item1.Compile(output);
            InputRangeMax.Item1.Compile(output);
            OutputRangeMin.Item1.Compile(output);
            OutputRangeMax.Item1.Compile(output);
            Input.Item1.Compile(output);
            output.Write(Ops.RemapFloat3.Op(InputRangeMin.Item1.Destinations[InputRangeMin.Item2], InputRangeMax.Item1.Destinations[InputRangeMax.Item2], OutputRangeMin.Item1.Destinations[OutputRangeMin.Item2], OutputRangeMax.Item1.Destinations[OutputRangeMax.Item2], Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Three inputs, two values and a ThresholdSignal, handed to the op in that order with one V32
    /// result slot.
    /// </summary>
    public class ThresholdFloat : IR
    {
        public Tuple<IR, int> Input0;
        public Tuple<IR, int> Input1;
        public Tuple<IR, int> ThresholdSignal;

        public override SpaghetType Type => SpaghetType.Float;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input0.Item1.SetupStorage(stackAllocator);
            Input1.Item1.SetupStorage(stackAllocator);
            ThresholdSignal.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input0.Item1.ConvertAddresses(offsets, visited);
            Input1.Item1.ConvertAddresses(offsets, visited);
            ThresholdSignal.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input0.Item1.Compile(output);
            Input1.Item1.Compile(output);
            ThresholdSignal.Item1.Compile(output);
            output.Write(Ops.ThresholdFloat.Op(Input0.Item1.Destinations[Input0.Item2], Input1.Item1.Destinations[Input1.Item2], ThresholdSignal.Item1.Destinations[ThresholdSignal.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Three-wide threshold using the same input order as ThresholdFloat, with one V128 result
    /// slot.
    /// </summary>
    public class ThresholdFloat3 : IR
    {
        public Tuple<IR, int> Input0;
        public Tuple<IR, int> Input1;
        public Tuple<IR, int> ThresholdSignal;

        public override SpaghetType Type => SpaghetType.Float3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input0.Item1.SetupStorage(stackAllocator);
            Input1.Item1.SetupStorage(stackAllocator);
            ThresholdSignal.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input0.Item1.ConvertAddresses(offsets, visited);
            Input1.Item1.ConvertAddresses(offsets, visited);
            ThresholdSignal.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input0.Item1.Compile(output);
            Input1.Item1.Compile(output);
            ThresholdSignal.Item1.Compile(output);
            output.Write(Ops.ThresholdFloat3.Op(Input0.Item1.Destinations[Input0.Item2], Input1.Item1.Destinations[Input1.Item2], ThresholdSignal.Item1.Destinations[ThresholdSignal.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Declares Int3 as its Type and reserves a full V128 slot for its one result.
    /// </summary>
    public class LengthInt3 : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Int3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.LengthInt3.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// One Float3 input and a Float3 result held in a V128 slot.
    /// </summary>
    public class LengthFloat3 : IR
    {
        public Tuple<IR, int> Input;

        public override SpaghetType Type => SpaghetType.Float3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.LengthFloat3.Op(Input.Item1.Destinations[Input.Item2], Destinations[0]));
        }
    }

    /// <summary>
    /// Samples with one scalar input and a V32 result. The curve is chosen by the plain CurveIndex
    /// field rather than by an input node, so there is nothing extra to set up or convert.
    /// </summary>
    public class SampleCurve : IR
    {
        public Tuple<IR, int> Input;
        /// <summary>
        /// Narrowed with Convert.ToInt16 when compiling, so any value outside -32768..32767 throws
        /// OverflowException at that point; for example, 40000 fails while 5 is passed as 5.
        /// </summary>
        public int CurveIndex;

        public override SpaghetType Type => SpaghetType.Float;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            output.Write(Ops.SampleCurve.Op(Input.Item1.Destinations[Input.Item2], Convert.ToInt16(CurveIndex), Destinations[0]));
        }
    }

    /// <summary>
    /// Min and Max are plain floats written into the op, so unlike ClampFloat there are no bound
    /// nodes to set up, convert or compile; only Input takes part in the passes.
    /// </summary>
    public class WrapFloat : IR
    {
        public Tuple<IR, int> Input;
        public float Min;
        public float Max;

        public override SpaghetType Type => SpaghetType.Float;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Input.Item1.SetupStorage(stackAllocator);

            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        // prettier-ignore
        protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
        {
            Input.Item1.ConvertAddresses(offsets, visited);
        }

        // prettier-ignore
        protected override void CompileImpl(CodeWriter output)
        {
            Input.Item1.Compile(output);
            // Writes WrapFloatLiteralBounds rather than an Ops-prefixed op, passing the input
            // slot, the two literal bounds and the result slot.
            output.Write(WrapFloatLiteralBounds.Op(Input.Item1.Destinations[Input.Item2], Min, Max, Destinations[0]));
        }
    }
}
