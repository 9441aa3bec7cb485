using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Bounce;
using Bounce.Collections;
using Spaghet.Compiler;
using static BrSerialize;

using Bounce.TaleSpire.AssetManagement;
using Spaghet.VM;

using Bounce.Unmanaged;

using Bounce.Mathematics;

using Bounce.UnsafeViews;
using Bounce.BlobAssets;

using Unity.Burst.Intrinsics;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;

using Spaghet.Legacy;
using UnityEngine.Serialization;

using Unity.Burst;
using Unity.Collections;

using StateMachineManager_V4 = Spaghet.Legacy.V4.StateMachineManager;
using PrivateState_V4 = Spaghet.Legacy.V4.PrivateState;
using UniqueScriptId_V4 = Spaghet.Legacy.V4.UniqueScriptId;
using ExecutionState_V4 = Spaghet.Legacy.V4.ExecutionState;


namespace Spaghet.Runtime
{
    /// <summary>
    /// Owns the native collections for one zone's scripts and frees them in Dispose. State index 0
    /// is always a null entry, so a real script's state index is never 0.
    /// </summary>
    public partial class StateMachineManager
    {
        readonly short3 _zoneCoord;
        NativeList<PrivateState> _state;
        NativeHashMap<UniqueScriptId, int> _stateLookup;
        
        NativeList<LocalMessageToScript> _inboundMessages;
        NativeParallelHashMap<UniqueScriptId, InboundMessageInfo> _inboundMessageIndex;
        NativeList<OutboundStateMessage> _outboundMessages;

        NativeSharedIntArray _scriptIdHeads;

        NativeList<JobHandle> _tempJobHandles;

        // This zone's own globals block (time), for StepManager calls that bring none and for the
        // jobs that animate the zone's dynamics.
        StateMachineSharedGlobals _sharedGlobals;

        public NativeList<byte> Globals => _sharedGlobals.Globals;

        public static NativeSharedIntArray CreateScriptIdHeadsArray(Allocator allocator)
        {
            return new NativeSharedIntArray(16, 1, allocator);
        }

        // Empty SMM
        public StateMachineManager(short3 zoneCoord) :
            this(zoneCoord, new NativeList<PrivateState>(0, Allocator.Persistent),
                CreateScriptIdHeadsArray(Allocator.Persistent))
        {
            // State indicies are 1-indexed so insert a null script
            _state.Add(new PrivateState());
        }

        /// <summary>
        /// Builds the id-to-index lookup from the given states. The null entry at index 0 is
        /// skipped, so only real scripts can be found.
        /// </summary>
        StateMachineManager(short3 zoneCoord, NativeList<PrivateState> stateStore, NativeSharedIntArray scriptIdHeads)
        {
            _zoneCoord = zoneCoord;
            _state = stateStore;

            int stateLength = _state.Length;
            _stateLookup = new NativeHashMap<UniqueScriptId, int>(stateLength, Allocator.Persistent);
            for (int i = 0; i < stateLength; i++)
            {
                ref PrivateState pState = ref _state.ElementReadOnlyRef(i);
                if (!pState.ScriptId.IsNull)
                    _stateLookup.Add(pState.ScriptId, i);
            }


            _tempJobHandles = new NativeList<JobHandle>(30, Allocator.Persistent);

            _inboundMessages = new NativeList<LocalMessageToScript>(10, Allocator.Persistent);
            _inboundMessageIndex =
                new NativeParallelHashMap<UniqueScriptId, InboundMessageInfo>(10, Allocator.Persistent);
            _outboundMessages = new NativeList<OutboundStateMessage>(10, Allocator.Persistent);
            _sharedGlobals = new StateMachineSharedGlobals(Allocator.Persistent);

            _scriptIdHeads = scriptIdHeads;
        }

        /// <summary>
        /// The lookup is used as given and is not rebuilt. It must already map every non-null
        /// ScriptId in stateStore to that state's index.
        /// </summary>
        StateMachineManager(short3 zoneCoord, NativeList<PrivateState> stateStore,
            NativeSharedIntArray scriptIdHeads,
            NativeHashMap<UniqueScriptId, int> stateLookup)
        {
            _zoneCoord = zoneCoord;
            _state = stateStore;
            _stateLookup = stateLookup;

            _scriptIdHeads = scriptIdHeads;

            _tempJobHandles = new NativeList<JobHandle>(30, Allocator.Persistent);

            _inboundMessages = new NativeList<LocalMessageToScript>(10, Allocator.Persistent);
            _inboundMessageIndex =
                new NativeParallelHashMap<UniqueScriptId, InboundMessageInfo>(10, Allocator.Persistent);
            _outboundMessages = new NativeList<OutboundStateMessage>(10, Allocator.Persistent);
            _sharedGlobals = new StateMachineSharedGlobals(Allocator.Persistent);
        }


        /// <summary>
        /// Frees every collection, including the shared script id heads. Collections handed out by
        /// GetInternalState are freed here too.
        /// </summary>
        public void Dispose()
        {
            _state.MaybeDisposeAndSetDefault();
            _stateLookup.MaybeDisposeAndSetDefault();
            _tempJobHandles.MaybeDisposeAndSetDefault();

            _inboundMessageIndex.MaybeDisposeAndSetDefault();
            _inboundMessages.MaybeDisposeAndSetDefault();
            _outboundMessages.MaybeDisposeAndSetDefault();
            _scriptIdHeads.MaybeDisposeAndSetDefault();
            _sharedGlobals?.Dispose();
            _sharedGlobals = null;
        }

        /// <summary>
        /// Called every frame: writes the current time into this zone's globals.
        /// </summary>
        public void Update()
        {
            StateMachineSharedGlobals.WriteGlobals(_sharedGlobals.Globals, Time.time);
        }

        public bool TryGetState(UniqueScriptId id, out PrivateState privateState)
        {
            if (_stateLookup.TryGetValue(id, out int stateIndex))
            {
                privateState = _state[stateIndex];
                return true;
            }
            else
            {
                privateState = default;
                return false;
            }
        }

        /// <summary>
        /// Hands out this manager's own collections. They stay owned by it and become invalid after
        /// Dispose.
        /// </summary>
        public void GetInternalState(out NativeList<PrivateState> state, out NativeSharedIntArray scriptIdHeads,  
            out NativeHashMap<UniqueScriptId, int>  stateLookup)
        {
            state = _state;
            scriptIdHeads = _scriptIdHeads;
            stateLookup = _stateLookup;
        }


        /// <summary>
        /// Requests one slot. The returned index is at least 1, because index 0 is the null entry.
        /// </summary>
        [BurstDiscard]
        public int RequestStateSlot(int ownerId,
            BlobView<PlaceableData> boardObjectData, AssetsDataView.Index assetsDataViewIndex)
        {
            using var indicies = new NativeList<int>(1, Allocator.Temp);
            RequestStateSlots(_state, _scriptIdHeads, _stateLookup, ownerId, 1,
                boardObjectData, assetsDataViewIndex, indicies);
            return indicies[0];
        }

        [BurstCompile]
        public static void RequestStateSlots(NativeList<PrivateState> state,
            NativeSharedIntArray scriptIdHeads, NativeHashMap<UniqueScriptId, int> stateLookup,
            int ownerId, int placeableCount, BlobView<PlaceableData> placeableData,
            AssetsDataView.Index assetsDataViewIndex, NativeList<int> assignedStateIndicies)
        {
            // Without a list to receive the indices, no slots are assigned at all.
            if (!assignedStateIndicies.IsCreated)
                return;
            
            BDebug.Assert(placeableData.Value.StateMachineScript.Value.HasSpaghetScripts);
            if (placeableCount == 0)
                return;

            int stateLength = state.Length;
            // AssignStateSlots appends exactly placeableCount states to the end. With 5 states and
            // 3 placeables, the new indices are 5, 6 and 7.
            AssignStateSlots(ownerId, placeableCount, placeableData, state, scriptIdHeads);

            int stateLengthAfterAssignment = stateLength + placeableCount;
            for (int i = stateLength; i < stateLengthAfterAssignment; i++)
            {
                state.ElementRef(i).AssetsDataViewIndex = assetsDataViewIndex;
                assignedStateIndicies.Add(i);
                stateLookup.Add(state[i].ScriptId, i);
            }
        }



        static void AssignStateSlots(int ownerId, int placeableCount,
            BlobView<PlaceableData> placeableData, 
            NativeList<PrivateState> states, NativeSharedIntArray scriptIdHeads)
        {
            // Reserves a block of placeableCount ids for this owner and takes its first id as the
            // returned head minus the count. A return of 13 with a count of 3 gives ids 10, 11 and
            // 12.
            uint nextScriptId = (uint) (scriptIdHeads.Add(ownerId, placeableCount) - placeableCount);

            // Every new slot runs the same compiled script, so all of them start at its starting
            // op, byte offset and state code.
            ref readonly CompileResults.Packed cpr = ref placeableData.Value.StateMachineScript.Value.Compiled;

            for (int i = 0;  i < placeableCount; i++)
            {
                UniqueScriptId usid = new UniqueScriptId(ownerId, nextScriptId);

                // New states start as Yielded with a local start time of 0.
                states.Add(new PrivateState()
                {
                    ScriptId = usid,
                    LocalTimeStartTime = 0, 
                    PlaceableData = placeableData, 
                    ExecutionState = 
                    {
                        ExecutionResultCode = ExecutionResultCode.Yielded,
                        InstructionIndex = cpr.StartingOpIndex, 
                        InstructionReadHead = cpr.StartingOpByteOffset,
                        ExecutionStateCode = cpr.StartingStateCode
                    }
                });

                nextScriptId++;
            }
        }

        /// <summary>
        /// Sets the state of a receiving script using a message sent from another script on the local machine or a remote machine
        /// </summary>
        /// <returns>If a script exists that matches the message id and its script hash matches the message's</returns>
        public bool ReceiveMessage(in StateMessageV6 msg, bool resetLocalTime)
        {
            // Messages for ids this zone does not hold are dropped and return false.
            if (_stateLookup.TryGetValue(msg.QualifiedScriptId.ScriptId, out int stateIndex))
            {
                ref PrivateState privateState = ref _state.ElementReadOnlyRef(stateIndex);
                ScriptHash scriptHash = privateState.PlaceableData.Value.StateMachineScript.Value.ScriptHash;
                // A matching id is not enough. State from a script whose compiled hash differs is
                // rejected, not applied.
                if (scriptHash.Equals(msg.ScriptHash))
                {
                    privateState.ApplyStateMessage(msg, resetLocalTime, Time.time);
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Sets the state of a receiving script from a message that carries no script hash (as ops
        /// and saved sectors hold them), so it is applied to whatever script has that id.
        /// scriptId gives back the id the message is addressed to.
        /// </summary>
        /// <returns>If a script exists that matches the message id</returns>
        public bool ReceiveMessage(in StateMessage msg, bool resetLocalTime, ref UniqueScriptId scriptId)
        {
            scriptId = msg.QualifiedScriptId.ScriptId;
            if (_stateLookup.TryGetValue(scriptId, out int stateIndex))
            {
                ref PrivateState privateState = ref _state.ElementReadOnlyRef(stateIndex);
                ScriptHash scriptHash = privateState.PlaceableData.Value.StateMachineScript.Value.ScriptHash;
                privateState.ApplyStateMessage(new StateMessageV6(scriptId, scriptHash, msg.QualifiedScriptId.ZoneCoord,
                    msg.InstructionReadHead, msg.InstructionIndex, msg.ExecutionStateCode,
                    msg.StateA, msg.StateB, msg.StateC, msg.StateD), resetLocalTime, Time.time);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Queue a message for the script it is addressed to, to be handled on the next step
        /// </summary>
        public void PushMessage(LocalMessageToScript msg)
        {
            var targetScript = msg.UniqueScriptId;

            // Append the message to the end of inbound messages
            var msgIndex = _inboundMessages.Length;
            // Only the position of a script's first queued message is recorded. Later messages for
            // the same script only raise its count.
            _inboundMessages.Add(msg);

            // Update the message index
            if (_inboundMessageIndex.TryGetValue(targetScript, out var info))
            {
                var infoValue = _inboundMessageIndex[targetScript];
                infoValue.MessageCount += 1;
                _inboundMessageIndex[targetScript] = infoValue;
            }
            else
            {
                _inboundMessageIndex[targetScript] = new InboundMessageInfo(
                    targetScript,
                    msgIndex,
                    1
                );
            }
        }

        /// <summary>
        /// Run the scripts on the queued inbound messages and send the resulting outbound messages
        /// </summary>
        public void StepManager(ISpaghetMessageHandler owner) => StepManager(owner, _sharedGlobals);

        public void StepManager(ISpaghetMessageHandler owner, StateMachineSharedGlobals sharedGlobals)
        {
            // The job is only scheduled when a message is queued, but the queues are cleared
            // either way. A pushed message is therefore seen in at most one step.
            if (!_inboundMessageIndex.IsEmpty)
            {
                _tempJobHandles.Clear();
                _tempJobHandles.Add(RunStateMachineScriptsJob.Create(_state, _stateLookup, 
                        _inboundMessages, _inboundMessageIndex, _outboundMessages, _zoneCoord, sharedGlobals.Globals)
                    .Schedule());
                
                var scriptGroup = JobHandle.CombineDependencies(_tempJobHandles);
                // Completes the job before its outbound messages are read.
                scriptGroup.Complete();

                owner.SendMail(_outboundMessages);
                // Cleared after sending so the same messages are not sent again on the next step.
                _outboundMessages.Clear();
            }

            _inboundMessages.Clear();
            _inboundMessageIndex.Clear();
        }

        public void SerializeForSync(Writer writer)
        {
            // The using statement disposes this temporary map before the method returns.
            using var scriptHashes = new NativeParallelHashMap<ContentGuid, ScriptHash>(32, Allocator.Persistent);

            int placeableCount = _state.Length;
            // Convert.ToUInt16 throws OverflowException above 65535 states. The count includes the
            // null entry at index 0.
            writer.Write(Convert.ToUInt16(placeableCount));
            for (int i = 0; i < placeableCount; i++)
            {
                // Every slot is written, including index 0, so the indices stay the same after a
                // round trip.
                writer.Write(_state[i].ToSerialized());

                if (_state[i].PlaceableData.IsCreated)
                {
                    ref PlaceableData data = ref _state[i].PlaceableData.Value;
                    if (data.StateMachineScript.Value.HasStateMachineScript)
                    {
                        // Keyed by content id, so several placeables that share one content id
                        // write a single entry.
                        scriptHashes[new ContentGuid(data.Id)] = data.StateMachineScript.Value.ScriptHash;
                    }
                }
            }

            // States, then hashes, then id heads. DeserializeForSync reads them in this same
            // order.
            writer.WriteCollection(scriptHashes);

            writer.WriteCollection(_scriptIdHeads);
        }


        public static void DeserializeForSync(Reader reader,
            out NativeList<PrivateState.Serialized> serializedScriptStates, 
            out NativeSharedIntArray scriptIdHeads,
            out NativeParallelHashMap<ContentGuid, ScriptHash> scriptHashes)
        {
            reader.Read(out ushort pCount);
            // The capacity is the stored count, so adding pCount states does not reallocate.
            serializedScriptStates = new NativeList<PrivateState.Serialized>(pCount, Allocator.Persistent);

            for (int i = 0; i < pCount; i++)
            {
                reader.Read(out PrivateState.Serialized state);
                serializedScriptStates.Add(state);
            }

            reader.ReadCollection(out scriptHashes);

            NativeSharedIntArray.DeserializeAndAdvance(reader, out scriptIdHeads, Allocator.Persistent);
        }

        public static JobHandle StartCreateFromPersisted<T>(in PartialStateMachineManager partialStateMachineManager,
            // This is the set of all serialized layouts in the session
            NativeList<SerializedPlaceableLayout> serializedLayouts,
            // This is the Board placeable or Asset inventory item owning a script index
            NativeArray<T> placeables,
            // This is the container of placeables that can be indexed by their id. Entries in this container do not need a script index
            NativeHashMap<NGuid, BlobView<PlaceableData>> placeablesDb,
            JobHandle dependsOn)
            where T : unmanaged, IScriptIndexOwner
        {
            // Each layout owns AssetCount consecutive placeables, taken in layout order. With
            // counts 2 and 3, the second layout starts at placeable 2.
            int readIndex = 0;
            for (int i = 0; i < serializedLayouts.Length; i++)
            {
                ref SerializedPlaceableLayout layout = ref serializedLayouts.ElementReadOnlyRef(i);
                
                bool hasPlaceableData = placeablesDb.TryGetValue(layout.PlaceableId.Value, 
                    out BlobView<PlaceableData> placeableDataView);

                // Convert the state machine serialized state (assuming it exists) to 
                // PrivateState
                ProcessLayoutFixingScriptStateAndPlaceables(layout.PlaceableId, layout.AssetCount,
                    layout.HasStateMachineScriptState, readIndex, hasPlaceableData, 
                    placeableDataView, placeables, partialStateMachineManager);

                readIndex += layout.AssetCount;
            }

            // All the work above runs before this returns, and the handle passed in is returned
            // unchanged.
            return dependsOn;
        }

        /// <summary>
        /// Convert the layout's entry in serialized script state to real script state
        /// and set up the indicies of the script states in the SMM and the container's
        /// index to the script state.
        ///
        /// Layout : Serialized
        /// Placeable : Actual instantiation of the layout in a board
        /// Asset inventory item : Actual instantiation of an asset in a character's inventory
        /// SMM : State Machine Manager which owns script states
        /// 
        /// </summary>
        /// <param name="layoutContentId">PlaceableV0.Id from this layout's corresponding placeable</param>
        /// <param name="layoutAssetCount">Number of placeables for this layout</param>
        /// <param name="layoutHasScriptState">Whether this layout has serialized script state</param>
        /// <param name="baseElementIndexIntoPlaceableSlice">The beginning of the placeables' slice</param>
        /// <param name="hasPlaceableData">Whether this layout has a corresponding placeablesDb entry (Could be null if someone tampered with serialized layout)</param>
        /// <param name="placeables">The Board placeable or Asset inventory item owning a script index</param>
        public static void ProcessLayoutFixingScriptStateAndPlaceables<T>(in ContentGuid layoutContentId, 
            int layoutAssetCount, bool layoutHasScriptState, int baseElementIndexIntoPlaceableSlice,
            bool hasPlaceableData, BlobView<PlaceableData> placeableDataView,
            NativeArray<T> placeables,
            PartialStateMachineManager partialStateMachineManager)
            where T : unmanaged, IScriptIndexOwner
        {
            (NativeList<PrivateState.Serialized> serializedScriptStates,
                NativeArray<int> indexRemapTable,
                NativeList<PrivateState> scriptStates,
                NativeHashMap<UniqueScriptId, int> stateLookup,
                NativeSharedIntArray scriptIdHeads,
                NativeParallelHashMap<ContentGuid, ScriptHash> scriptHashes) = partialStateMachineManager;

            // The layout must describe a slice that lies within the placeables
            if (baseElementIndexIntoPlaceableSlice < 0 || layoutAssetCount < 0 ||
                (long)baseElementIndexIntoPlaceableSlice + layoutAssetCount > placeables.Length)
                return;

            // A layout needs script state only when its placeable data is known and has scripts.
            bool shouldHaveSmState =
                hasPlaceableData && placeableDataView.Value.StateMachineScript.Value.HasSpaghetScripts;

            // Saved state counts as stale only when a saved hash exists for this content and
            // differs from the current script's hash. A missing hash is treated as not stale.
            bool layoutScriptHashStale = shouldHaveSmState && scriptHashes.IsCreated &&
                                         scriptHashes.TryGetValue(layoutContentId, out var scriptHash) &&
                                         !scriptHash.Equals(placeableDataView.Value.StateMachineScript
                                             .Value.ScriptHash);

            int endIndex = baseElementIndexIntoPlaceableSlice + layoutAssetCount;


            // This is a table of decisions
            switch ((hasPlaceableData, shouldHaveSmState, layoutHasScriptState, layoutScriptHashStale))
            {
                // No placeable data and no serialized state for this layout.
                // Nothing to act on.
                case (false, _, false, _):
                // The placeable does not have a state machine script.
                // Nothing to act on.
                case (true, false, _, _):
                    return;

                // Serialized state exists and is not known to be stale, convert it to real state
                case (false, _, true, _):
                case (true, true, true, false):
                    for (int i = baseElementIndexIntoPlaceableSlice; i < endIndex; i++)
                    {
                        ref T placeable = ref placeables.ElementRef(i);

                        int oldIndex = placeable.ScriptIndex;
                        // All layouts was previous generated with script indexes so the index must exist
                        BDebug.Assert(oldIndex != -1);

                        // An old index outside the remap table or the saved states leaves the
                        // placeable with no script state (-1) and does not throw.
                        if (!IsIndexInRange(oldIndex, indexRemapTable.Length) ||
                            !IsIndexInRange(oldIndex, serializedScriptStates.Length))
                        {
                            placeable.ScriptIndex = -1;
                            continue;
                        }

                        // A remap value of 0 means the old index has not been seen yet. That is
                        // unambiguous because index 0 is the null entry.
                        int mappedIndex = indexRemapTable[oldIndex];
                        if (mappedIndex == 0)
                        {
                            // On first sight the old index is mapped to the slot about to be
                            // appended, which is the current length of scriptStates.
                            indexRemapTable[oldIndex] = placeable.ScriptIndex = scriptStates.Length;
                        }
                        else
                            placeable.ScriptIndex = mappedIndex;

                        var ps = PrivateState.FromSerialized(serializedScriptStates[oldIndex], placeableDataView);
                        stateLookup[ps.ScriptId] = placeable.ScriptIndex;
                        scriptStates.Add(ps);
                    }

                    break;

                // Placeable has a state machine script but the layout had no script states or
                // their script hash is stale, create fresh script states
                case (true, true, false, _):
                case (true, true, true, true):
                    // Skipped when the layout has no placeables, since no slot would be appended
                    // and reading scriptStates[lastSmIndex] would go past the end.
                    if (endIndex > baseElementIndexIntoPlaceableSlice)
                    {
                        int lastSmIndex = scriptStates.Length; // assigned new contiguous indexes will start from this
                        // Fresh ids are taken from owner 0's heads.
                        AssignStateSlots(0, layoutAssetCount, placeableDataView, scriptStates, scriptIdHeads);

                        // AssignStateSlots hands out one contiguous block of ids, so the next id
                        // is always the previous one plus 1.
                        UniqueScriptId nextSmsUsid = scriptStates[lastSmIndex].ScriptId;
                        for (int i = baseElementIndexIntoPlaceableSlice; i < endIndex; i++)
                        {
                            BDebug.Assert(nextSmsUsid.Equals(scriptStates[lastSmIndex].ScriptId),
                                "Sequential script id invariant broken");
                            int oldIndex = placeables.ElementRef(i).ScriptIndex;
                            if (IsIndexInRange(oldIndex, indexRemapTable.Length))
                            {
                                // Records the new slot so later placeables with the same old index
                                // also map to it.
                                indexRemapTable[oldIndex] = lastSmIndex;
                            }

                            stateLookup[nextSmsUsid] = lastSmIndex;
                            placeables.ElementRef(i).ScriptIndex = lastSmIndex;
                            lastSmIndex++;

                            nextSmsUsid = nextSmsUsid.Increment(1);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// The uint cast turns a negative index into a large value, so one comparison rejects both
        /// ends. For example, -1 becomes 4294967295.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static bool IsIndexInRange(int index, int length) => (uint)index < (uint)length;

        /// <summary>
        /// Returns null for a null input. The new manager rebuilds its lookup from the converted
        /// states.
        /// </summary>
        public static unsafe StateMachineManager UpgradeFrom(StateMachineManager_V4 oldSmm)
        {
            if (oldSmm == null)
                return default;
            var state = oldSmm.State;
            int count = state.Length;
            var newState = new NativeList<PrivateState>(count, Allocator.Persistent);
            for (int i = 0; i < count; i++)
            {
                ref PrivateState_V4 os = ref state.ElementReadOnlyRef(i);
                UniqueScriptId_V4 uid = os.ScriptId;
                ExecutionState_V4 es = os.ExecutionState;
                var pstate = new PrivateState()
                {
                    ScriptId = new UniqueScriptId(uid.OwnerId, uid.ScriptId),
                    LocalTimeStartTime = os.LocalTimeStartTime,
                    PlaceableData = BlobView<PlaceableData>.UnsafeCreateFromPtr((void*)os.PlaceableData),
                    ExecutionState = new ExecutionState()
                    {
                        InstructionReadHead = es.InstructionReadHead,
                        InstructionIndex = es.InstructionIndex,
                        ExecutionStateCode = es.ExecutionStateCode,
                        ExecutionResultCode = (ExecutionResultCode)es.ExecutionResultCode,
                        ExecutionFlags = es.ExecutionFlags
                    }
                };
                newState.Add(pstate);
            }

            var scriptIdHeads = new NativeSharedIntArray(oldSmm.ScriptIdHeads, Allocator.Persistent);
            return new StateMachineManager(oldSmm.ZoneCoord, newState, scriptIdHeads);
        }


        /// <summary>
        /// Holds the inputs and outputs of a restore from saved layouts until ToStateMachineManager
        /// turns them into a manager.
        /// </summary>
        public class PartialStateMachineManager
        {
            short3 _zoneCoord;

            // The set of serialized states for a group of layours. This is used as input when creating real state from it
            NativeList<PrivateState.Serialized> _serializedScriptStates;

            // Maps an old script index to its index in the deserialized script states
            NativeArray<int> _indexRemapTable;

            // The set of script states created from deserialized script states
            NativeList<PrivateState> _deserializedScriptStates;

            // The index into the script states that corresponds to a UniqueScriptId
            NativeHashMap<UniqueScriptId, int> _stateLookup;

            // The next free script id per owner
            NativeSharedIntArray _scriptIdHeads;

            // The script hashes that are in the placeables db, keyed by ContentGuid. Used to validate
            // whether deserialized script states match their current compiled state
            NativeParallelHashMap<ContentGuid, ScriptHash> _scriptHashes;

            public PartialStateMachineManager(short3 zoneCoord, NativeList<PrivateState.Serialized> serializedScriptStates,
                NativeList<PrivateState> deserializedScriptStates, 
                NativeHashMap<UniqueScriptId, int> stateLookup, NativeSharedIntArray scriptIdHeads,
                NativeParallelHashMap<ContentGuid, ScriptHash> scriptHashes)
            {
                // One entry per saved state, cleared to 0 so that every old index starts as
                // unmapped.
                _indexRemapTable =
                    new NativeArray<int>(serializedScriptStates.Length, Allocator.Persistent,
                        NativeArrayOptions.ClearMemory);

                _zoneCoord = zoneCoord;
                _serializedScriptStates = serializedScriptStates;
                _deserializedScriptStates = deserializedScriptStates;
                _stateLookup = stateLookup;
                _scriptIdHeads = scriptIdHeads;
                _scriptHashes = scriptHashes;

                // The 0th element is invalid so add it to the deserialized script states
                deserializedScriptStates.Add(new PrivateState());
            }

            /// <summary>
            /// Frees the inputs that are only needed while restoring. The states, lookup and id
            /// heads move into the returned manager, which frees them on Dispose.
            /// </summary>
            public StateMachineManager ToStateMachineManager()
            {
                // Release the inputs that are no longer needed
                _serializedScriptStates.MaybeDisposeAndSetDefault();
                _scriptHashes.MaybeDisposeAndSetDefault();
                _indexRemapTable.MaybeDisposeAndSetDefault();
                return new StateMachineManager(_zoneCoord, _deserializedScriptStates, _scriptIdHeads, _stateLookup);
            }


            /// <summary>
            /// Hands out the same collections this object holds, so writes through them change the
            /// restore in progress.
            /// </summary>
            public void Deconstruct(out NativeList<PrivateState.Serialized> serializedScriptStates,
                out NativeArray<int> indexRemapTable, out NativeList<PrivateState> deserializedScriptStates,
                out NativeHashMap<UniqueScriptId, int> stateLookup, out NativeSharedIntArray scriptIdHeads,
                out NativeParallelHashMap<ContentGuid, ScriptHash> scriptHashes)
            {
                serializedScriptStates = _serializedScriptStates;
                indexRemapTable = _indexRemapTable;
                deserializedScriptStates = _deserializedScriptStates;
                stateLookup = _stateLookup;
                scriptIdHeads = _scriptIdHeads;
                scriptHashes = _scriptHashes;
            }
            
        }


        /// <summary>
        /// A ScriptIndex of -1 means the owner has no script state.
        /// </summary>
        public interface IScriptIndexOwner
        {
            int ScriptIndex { get; set; }

        }
    }
}
