/*
 * A float-typed IR node that emits no code of its own. Storage setup, address conversion and
 * compilation all pass straight to its wrapped input, and setup also reserves one 32-bit slot for
 * this node's result.
 */
using System;
using System.Collections.Generic;
using Spaghet.Compiler.Ops;
using Unity.Mathematics;

namespace Spaghet.Compiler.IntermediateRepresentation
{

public class Wrap : IR
{

    public override SpaghetType Type => SpaghetType.Float;
    public Tuple<IR, int> Input;
    
    internal override void SetupStorageImpl(StackSlotAllocator stackAllocator, List<Address> addresses)
    {
        Input.Item1.SetupStorage(stackAllocator);
        addresses.Add(stackAllocator.GetSlot(SizeCode.V32));
    }
    
    protected override void ConvertAddressesImpl((uint, uint) offsets, HashSet<IR> visited)
    {
        Input.Item1.ConvertAddresses(offsets, visited);
    }
    
    protected override void CompileImpl(CodeWriter output)
    {
        Input.Item1.Compile(output);
    }
}

}
