using System.Runtime.InteropServices;
using Bounce.TaleSpire.AssetManagement;
using Bounce.BlobAssets;
using Spaghet.Runtime;
using Unity.Burst;

namespace Spaghet.VM
{
    /// <summary>
    /// The running state of one script: its id, the placeable data it runs for and where its assets sit, the
    /// local time origin, where execution stopped, and 32 bytes of private storage (_a to _d) that
    /// Private addresses index by byte offset and state messages carry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    [BurstCompile]
    public unsafe struct PrivateState
    {
        public UniqueScriptId ScriptId;
        public BlobView<PlaceableData> PlaceableData;
        /// <summary>Where the placeable's assets sit in the shared asset data (PlaceableManager's load state).</summary>
        public AssetsDataView.Index AssetsDataViewIndex;
        public float LocalTimeStartTime;
        public ExecutionState ExecutionState;

        public ulong _a;
        public ulong _b;
        public ulong _c;
        public ulong _d;

        public T GetAtByteOffset<T>(uint byteOffset) where T : unmanaged
        {
            fixed (ulong* storage = &_a)
                return *(T*)((byte*)storage + byteOffset);
        }

        public void SetAtByteOffset<T>(uint byteOffset, ref T value) where T : unmanaged
        {
            fixed (ulong* storage = &_a)
                *(T*)((byte*)storage + byteOffset) = value;
        }

        /// <summary>
        /// Takes over the sender's position, state code and storage. The script resumes as
        /// Yielded, so the next message continues from the op the sender stopped at.
        /// </summary>
        public void ApplyStateMessage(in StateMessageV6 msg, bool resetLocalTime, float time)
        {
            ExecutionState.InstructionReadHead = msg.InstructionReadHead;
            ExecutionState.InstructionIndex = msg.InstructionIndex;
            ExecutionState.ExecutionStateCode = msg.ExecutionStateCode;
            ExecutionState.ExecutionResultCode = ExecutionResultCode.Yielded;
            _a = msg.StateA;
            _b = msg.StateB;
            _c = msg.StateC;
            _d = msg.StateD;
            if (resetLocalTime)
                LocalTimeStartTime = time;
        }

        /// <summary>
        /// Everything but the placeable data, which is a pointer into this run's memory: the
        /// placeable's id stands for it, so a reader finds the data again in its own table.
        /// </summary>
        public Serialized ToSerialized() => new Serialized
        {
            ScriptId = ScriptId,
            PlaceableId = PlaceableData.IsCreated ? PlaceableData.Value.Id : default,
            LocalTimeStartTime = LocalTimeStartTime,
            ExecutionState = ExecutionState,
            A = _a,
            B = _b,
            C = _c,
            D = _d,
        };

        public static PrivateState FromSerialized(in Serialized serialized, BlobView<PlaceableData> placeableData) => new PrivateState
        {
            ScriptId = serialized.ScriptId,
            PlaceableData = placeableData,
            LocalTimeStartTime = serialized.LocalTimeStartTime,
            ExecutionState = serialized.ExecutionState,
            _a = serialized.A,
            _b = serialized.B,
            _c = serialized.C,
            _d = serialized.D,
        };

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
