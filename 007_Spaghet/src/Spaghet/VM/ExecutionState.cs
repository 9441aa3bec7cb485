using System.Runtime.InteropServices;

namespace Spaghet.VM
{
    /// <summary>
    /// Where a script stopped and why, in 8 bytes: the byte offset and index of the next op, the
    /// state code set by the script, the result code of the last run and flags.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    public struct ExecutionState
    {
        [FieldOffset(0)] public ushort InstructionReadHead;
        [FieldOffset(2)] public ushort InstructionIndex;
        [FieldOffset(4)] public ushort ExecutionStateCode;
        [FieldOffset(6)] public ExecutionResultCode ExecutionResultCode;
        [FieldOffset(7)] public byte ExecutionFlags;

        /// <summary>
        /// 0xFFFF in the state code is a sentinel, not a real state.
        /// </summary>
        public bool IgnoreStateMachineAndRunAllSubAssetScripts => ExecutionStateCode == 0xFFFF;
    }
}
