/*
 * Packs a script's read head, instruction index, state code, result byte and flag byte into
 * exactly 8 bytes; a state code of 0xFFFF is read as bypassing the state machine.
 */
using System.Runtime.InteropServices;

namespace Spaghet.Legacy.Beta
{
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    public struct ExecutionState
    {
        [FieldOffset(0)] public ushort InstructionReadHead;
        [FieldOffset(2)] public ushort InstructionIndex;
        [FieldOffset(4)] public ushort ExecutionStateCode;
        [FieldOffset(6)] public byte ExecutionResultCode;
        [FieldOffset(7)] public byte ExecutionFlags;
        
        public bool IgnoreStateMachineAndRunAllSubAssetScripts => ExecutionStateCode == 0xFFFF;
    }
}
