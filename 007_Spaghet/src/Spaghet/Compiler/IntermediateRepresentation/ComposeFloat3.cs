/*
 * Builds three-component vector nodes by packing three separate 32-bit inputs into one 128-bit
 * stack slot. Each node first has its inputs set up their storage and then reserves its own V128
 * slot. Address conversion is passed on to the inputs. Compilation emits the inputs' code before
 * the single pack op, so the source slots are written before they are read. The float and int
 * variants run the same steps and emit the same pack op; they differ only in the type they report.
 */
using Spaghet.Compiler.Ops;
using Bounce.ManagedCollections;
using System;
using System.Collections.Generic;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    /// <summary>Composes a number of input values into a Float3 value.</summary>
    public class ComposeFloat3 : IR
    {
        /// <summary>
        /// Each entry pairs a source node with the index into that node's Destinations that holds
        /// the wanted value, so a node with several results can feed just one of them.
        /// </summary>
        public List<Tuple<IR, int>> Inputs;

        public override SpaghetType Type => SpaghetType.Float3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Inputs.Map(x => x.Item1.SetupStorage(stackAllocator));
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        protected override void ConvertAddressesImpl((uint stack, uint global) offsets, HashSet<IR> visited)
        {
            Inputs.Map(x => x.Item1.ConvertAddresses(offsets, visited));
        }

        protected override void CompileImpl(CodeWriter output)
        {
            Inputs.Map(x => x.Item1.Compile(output));
            // Only Inputs[0], [1] and [2] are passed to the pack op, in that order. With fewer
            // than three entries, the List indexer throws ArgumentOutOfRangeException here.
            output.Write(Pack3V32IntoV128.Op(Inputs[0].Item1.Destinations[Inputs[0].Item2], Inputs[1].Item1.Destinations[Inputs[1].Item2], Inputs[2].Item1.Destinations[Inputs[2].Item2], Destinations[0]));
        }
    }

    /// <summary>Composes a number of input values into a Int3 value.</summary>
    public class ComposeInt3 : IR
    {
        public List<Tuple<IR, int>> Inputs;

        /// <summary>
        /// Type reports Int3, as the packed components come from int inputs.
        /// </summary>
        public override SpaghetType Type => SpaghetType.Int3;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            Inputs.Map(x => x.Item1.SetupStorage(stackAllocator));
            addresses.Add(stackAllocator.GetSlot(SizeCode.V128));
        }

        protected override void ConvertAddressesImpl((uint stack, uint global) offsets, HashSet<IR> visited)
        {
            Inputs.Map(x => x.Item1.ConvertAddresses(offsets, visited));
        }

        protected override void CompileImpl(CodeWriter output)
        {
            Inputs.Map(x => x.Item1.Compile(output));
            output.Write(Pack3V32IntoV128.Op(Inputs[0].Item1.Destinations[Inputs[0].Item2], Inputs[1].Item1.Destinations[Inputs[1].Item2], Inputs[2].Item1.Destinations[Inputs[2].Item2], Destinations[0]));
        }
    }
}
