using System;
using System.Runtime.InteropServices;

namespace Spaghet.Legacy.V4
{
    /// <summary>
    /// The version 4 running state of a script. PlaceableData is a raw pointer to the placeable's
    /// packed data; _a to _d are the script's private storage.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PrivateState
    {
        public UniqueScriptId ScriptId;
        public IntPtr PlaceableData;
        public float LocalTimeStartTime;
        public ExecutionState ExecutionState;

        public ulong _a;
        public ulong _b;
        public ulong _c;
        public ulong _d;

        /// <summary>
        /// The persisted form: the placeable's id stands for the pointer to its data.
        /// </summary>
        public struct Serialized
        {
            public UniqueScriptId ScriptId;
            public Bounce.Unmanaged.NGuid PlaceableId;
            public float LocalTimeStartTime;
            public ExecutionState ExecutionState;
            public ulong A;
            public ulong B;
            public ulong C;
            public ulong D;
        }
    }
}
