using System.Runtime.InteropServices;

namespace Spaghet.Legacy.V4
{
    /// <summary>
    /// The version 4 execution state, 8 bytes, laid out as the current Spaghet.VM.ExecutionState.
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
        /// 0xFFFF in the state code is a sentinel, not a real state, as in Spaghet.VM.ExecutionState.
        /// </summary>
        public bool IgnoreStateMachineAndRunAllSubAssetScripts => ExecutionStateCode == 0xFFFF;
    }
}
