/*
 * Yields TempAssetYRot as a float. The node has no inputs, reserves one V32 stack slot and emits
 * one load op that names that slot as its destination.
 */
using System.Collections.Generic;
using Spaghet.Compiler.Ops;

namespace Spaghet.Compiler.IntermediateRepresentation
{
    /// <summary>Reads the TempAssetYRot global.</summary>
    public class TempAssetYRot : IR
    {
        public override SpaghetType Type => SpaghetType.Float;
        
        internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
        {
            addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
        }
        
        protected override void CompileImpl(CodeWriter output)
        {
            output.Write(LoadTempAssetYRot.Op(Destinations[0]));
        }
    }
}
