/*
 * Exposes Time as a float without emitting code, by using a fixed global address as its storage.
 */
using System.Collections.Generic;
using Spaghet.Compiler.Ops;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    /// <summary>Reads the Time global.</summary>
    public class Time : IR
    {
        public override SpaghetType Type => SpaghetType.Float;

        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            // The global address is added in place of an allocator slot, so no stack space is
            // reserved.
            addresses.Add(GlobalsHandler.TimeAddress);
        }

        /// <summary>
        /// Nothing is emitted; readers use the global address directly.
        /// </summary>
        protected override void CompileImpl(CodeWriter output)
        {
        }
    }
}
