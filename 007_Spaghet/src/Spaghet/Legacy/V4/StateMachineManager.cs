using Bounce.BlobAssets;
using Bounce.Mathematics;
using Bounce.TaleSpire.AssetManagement;
using Bounce.Unmanaged;
using Spaghet.Compiler;
using Unity.Collections;
using static BrSerialize;

namespace Spaghet.Legacy.V4
{
    /// <summary>
    /// The version 4 manager of a zone's script states, kept so old boards can be read and
    /// upgraded (Spaghet.Runtime.StateMachineManager.UpgradeFrom).
    /// </summary>
    public class StateMachineManager
    {
        public readonly short3 ZoneCoord;
        public readonly NativeList<PrivateState> State;
        public readonly NativeSharedIntArray ScriptIdHeads;
        // Script id to state index, built from the states as the runtime manager builds its own.
        readonly NativeHashMap<UniqueScriptId, int> _stateLookup;

        public StateMachineManager(short3 zoneCoord, NativeList<PrivateState> state, NativeSharedIntArray scriptIdHeads)
        {
            ZoneCoord = zoneCoord;
            State = state;
            ScriptIdHeads = scriptIdHeads;

            int stateLength = state.Length;
            _stateLookup = new NativeHashMap<UniqueScriptId, int>(stateLength, Allocator.Persistent);
            for (int i = 0; i < stateLength; i++)
            {
                var scriptId = state[i].ScriptId;
                if (scriptId.OwnerId != 0 || scriptId.ScriptId != 0)
                    _stateLookup.Add(scriptId, i);
            }
        }

        /// <summary>
        /// Hands out this manager's own collections; they are freed by Dispose.
        /// </summary>
        public void GetInternalState(out NativeList<PrivateState> state, out NativeSharedIntArray scriptIdHeads,
            out NativeHashMap<UniqueScriptId, int> stateLookup)
        {
            state = State;
            scriptIdHeads = ScriptIdHeads;
            stateLookup = _stateLookup;
        }

        /// <summary>
        /// Appends placeableCount new states for the placeable, each with a fresh id of the owner
        /// and starting where its compiled script starts, and adds their indices to
        /// assignedStateIndicies.
        /// </summary>
        public static void RequestStateSlots(NativeList<PrivateState> state,
            NativeSharedIntArray scriptIdHeads, NativeHashMap<UniqueScriptId, int> stateLookup,
            int ownerId, int placeableCount, BlobView<PlaceableData> placeableData,
            AssetsDataView.Index assetsDataViewIndex, NativeList<int> assignedStateIndicies)
        {
            if (placeableCount == 0)
                return;

            // Reserves a block of placeableCount ids for this owner; the first is the returned head
            // minus the count.
            uint nextScriptId = (uint)(scriptIdHeads.Add(ownerId, placeableCount) - placeableCount);
            ref readonly CompileResults.Packed cpr = ref placeableData.Value.StateMachineScript.Value.Compiled;

            for (int i = 0; i < placeableCount; i++)
            {
                var usid = new UniqueScriptId(ownerId, nextScriptId);
                int index = state.Length;
                unsafe
                {
                    state.Add(new PrivateState
                    {
                        ScriptId = usid,
                        PlaceableData = (System.IntPtr)placeableData.GetUnsafePtr(),
                        LocalTimeStartTime = 0,
                        ExecutionState =
                        {
                            ExecutionResultCode = ExecutionResultCode.Yielded,
                            InstructionIndex = cpr.StartingOpIndex,
                            InstructionReadHead = cpr.StartingOpByteOffset,
                            ExecutionStateCode = cpr.StartingStateCode
                        }
                    });
                }
                stateLookup.Add(usid, index);
                assignedStateIndicies.Add(index);
                nextScriptId++;
            }
        }

        /// <summary>
        /// Reads a zone's persisted script state into a new manager for the zone, in the order the
        /// runtime manager's sync form has it: the state count, each state with its placeable's id,
        /// the script hashes (not kept), then the script id heads. Version 4 states are counted
        /// from index 0, with no null entry (a placeable without a script has index -1). Each state
        /// points at its placeable's data found by id in placeables, or at nothing when the id is
        /// not there.
        /// </summary>
        public static void DeserializeForPersistence(short3 coord, Reader reader,
            NativeHashMap<NGuid, PlaceableLoadState> legacyStates,
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeables, ref StateMachineManager manager)
        {
            reader.Read(out ushort stateCount);
            var state = new NativeList<PrivateState>(stateCount, Allocator.Persistent);
            for (int i = 0; i < stateCount; i++)
            {
                reader.Read(out PrivateState.Serialized serialized);
                placeables.TryGetValue(serialized.PlaceableId, out var placeableData);
                unsafe
                {
                    state.Add(new PrivateState
                    {
                        ScriptId = serialized.ScriptId,
                        PlaceableData = (System.IntPtr)placeableData.GetUnsafePtr(),
                        LocalTimeStartTime = serialized.LocalTimeStartTime,
                        ExecutionState = serialized.ExecutionState,
                        _a = serialized.A,
                        _b = serialized.B,
                        _c = serialized.C,
                        _d = serialized.D,
                    });
                }
            }

            reader.ReadCollection(out NativeParallelHashMap<ContentGuid, Runtime.ScriptHash> scriptHashes);
            scriptHashes.Dispose();
            NativeSharedIntArray.DeserializeAndAdvance(reader, out var scriptIdHeads, Allocator.Persistent);

            manager?.Dispose();
            manager = new StateMachineManager(coord, state, scriptIdHeads);
        }

        /// <summary>
        /// Frees the states, the script id heads and the lookup; the manager is not used afterwards.
        /// </summary>
        public void Dispose()
        {
            if (State.IsCreated)
                State.Dispose();
            if (ScriptIdHeads.IsCreated)
                ScriptIdHeads.Dispose();
            if (_stateLookup.IsCreated)
                _stateLookup.Dispose();
        }
    }
}
