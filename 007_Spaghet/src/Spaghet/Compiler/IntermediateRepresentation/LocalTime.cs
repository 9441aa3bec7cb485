/*
 * Yields LocalTime as a float by reserving one V32 stack slot and emitting one load op into it.
 * Time, by contrast, uses a fixed global address and emits nothing.
 */
using System.Collections.Generic;
using Spaghet.Compiler.Ops;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    /// <summary>Reads the LocalTime global.</summary>
    public class LocalTime : IR
    {
        public override SpaghetType Type => SpaghetType.Float;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }

        protected override void CompileImpl(CodeWriter output)
        {
            output.Write(LoadLocalTime.Op(Destinations[0]));
        }
    }
}
