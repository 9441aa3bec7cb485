using Bounce.Mathematics;
using System.Runtime.InteropServices;
using Unity.Burst;

namespace Spaghet.Legacy.Beta
{
    /// <summary>
    /// Fixed at 64 bytes; field offsets are spelled out so the layout never depends on field order.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 64)]
    [BurstCompile]
    public unsafe struct PrivateState
    {
        [FieldOffset(0)]
        public UniqueScriptId ScriptId;
        [FieldOffset(sizeof(ulong))]
        private uint UNUSED;
        /// <summary>
        /// Offset 12: after the 8-byte script id and 4 unused bytes.
        /// </summary>
        [FieldOffset(sizeof(ulong) + sizeof(uint))]
        public short3 ZoneCoord;
        [FieldOffset(sizeof(ulong) + sizeof(uint) + sizeof(ushort) * 3)]
        public ushort AssetBehaviourIndex;
        /// <summary>
        /// Offset 20, after the 6-byte ZoneCoord at 12 and the ushort at 18.
        /// </summary>
        [FieldOffset(sizeof(ulong) + sizeof(uint) + sizeof(ushort) * 4)]
        public int RTStackIdOrSMInstructionIndex;
        /// <summary>
        /// Offset 24; ExecutionState may reach up to offset 32 before _a begins.
        /// </summary>
        [FieldOffset(sizeof(ulong) + sizeof(uint) + sizeof(ushort) * 4 + sizeof(uint))]
        public ExecutionState ExecutionState;

        // Just adding the _a, _b, etc here so that if you look at a point
        // in the debugger it shows all 64 bytes
        [FieldOffset(sizeof(ulong) * 4)]
        public ulong _a;
        [FieldOffset(sizeof(ulong) * 5)]
        public ulong _b;
        [FieldOffset(sizeof(ulong) * 6)]
        public ulong _c;
        [FieldOffset(sizeof(ulong) * 7)]
        public ulong _d;

    }
}
