/*
 * A Burst job that walks the inbound message list once and resumes scripts in the VM with one
 * shared scratch stack. It skips a message when the script is unknown, has no state machine
 * script, or the message is stale. Every field is a native container or value handed in through
 * Create, and the job never disposes any of them.
 */
using Bounce.Mathematics;
using Bounce.Unmanaged;
using Spaghet.VM;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace Spaghet.Runtime
{
    /// <summary>
    /// Delivers the queued messages, in the order they were pushed, to the scripts they are
    /// addressed to and resumes each script in the VM. A message whose expected op index is not
    /// the op its script is waiting at is stale and dropped. A script that runs on to its next
    /// yield sends its new state out.
    /// </summary>
    [BurstCompile]
    public struct RunStateMachineScriptsJob : IJob
    {
        NativeList<PrivateState> _states;
        NativeHashMap<UniqueScriptId, int> _stateLookup;
        NativeList<LocalMessageToScript> _inboundMessages;
        /// <summary>
        /// This map is consulted only through ContainsKey, as a filter: a message whose script has
        /// no entry here is skipped even if its state exists.
        /// </summary>
        NativeParallelHashMap<UniqueScriptId, InboundMessageInfo> _inboundMessageIndex;
        NativeList<OutboundStateMessage> _outboundMessages;
        short3 _zoneCoord;
        NativeList<byte> _globals;

        public static RunStateMachineScriptsJob Create(NativeList<PrivateState> states,
            NativeHashMap<UniqueScriptId, int> stateLookup,
            NativeList<LocalMessageToScript> inboundMessages,
            NativeParallelHashMap<UniqueScriptId, InboundMessageInfo> inboundMessageIndex,
            NativeList<OutboundStateMessage> outboundMessages, short3 zoneCoord, NativeList<byte> globals)
        {
            return new RunStateMachineScriptsJob
            {
                _states = states,
                _stateLookup = stateLookup,
                _inboundMessages = inboundMessages,
                _inboundMessageIndex = inboundMessageIndex,
                _outboundMessages = outboundMessages,
                _zoneCoord = zoneCoord,
                _globals = globals,
            };
        }

        public unsafe void Execute()
        {
            var resources = default(TsAsset.Packed);
            var globals = _globals.AsArray();
            var noTransforms = default(NativeArray<ScriptTransform>);
            // One Temp stack serves every resumed script. It only grows, and ClearMemory zeroes
            // just the bytes a resize adds.
            using var stack = new NativeList<byte>(64, Allocator.Temp);

            for (int i = 0; i < _inboundMessages.Length; i++)
            {
                var msg = _inboundMessages[i];
                if (!_inboundMessageIndex.ContainsKey(msg.UniqueScriptId) ||
                    !_stateLookup.TryGetValue(msg.UniqueScriptId, out int stateIndex))
                    continue;

                ref PrivateState state = ref _states.ElementRef(stateIndex);
                if (!state.PlaceableData.IsCreated || !state.PlaceableData.Value.StateMachineScript.Value.HasStateMachineScript)
                    continue;
                if (state.ExecutionState.InstructionIndex != msg.ExpectededOpIndex)
                    continue;

                // A negative code skips the resume, and nothing is sent for this message.
                int resumeCode = msg.Deliver(ref state);
                if (resumeCode < 0)
                    continue;

                ref var script = ref state.PlaceableData.Value.StateMachineScript.Value;
                // The stack is resized up to the script's StackSize and never shrunk, so a later
                // smaller script reuses the larger buffer.
                if (stack.Length < script.Compiled.StackSize)
                    stack.Resize(script.Compiled.StackSize, NativeArrayOptions.ClearMemory);
                var instructions = (byte*)script.Compiled.Instructions.AsTempArray().GetUnsafeReadOnlyPtr();

                // Kept to compare after the run: the outbound message's last flag is true only
                // when the script changed LocalTimeStartTime, for example from 2.5 before the run
                // to 7.0 after it.
                float localTimeStartTime = state.LocalTimeStartTime;
                // The VM gets default resources, no transforms and the job's globals. The
                // execution state it returns replaces the stored one whatever the result code.
                state.ExecutionState = Eval.DispatchEval((byte*)stack.GetUnsafePtr(), state.ExecutionState, ref state,
                    ref resources, globals, 0, default, noTransforms, instructions, resumeCode);

                // Any other result code leaves the new state stored but sends no message.
                if (state.ExecutionState.ExecutionResultCode == ExecutionResultCode.Yielded)
                {
                    var message = new StateMessageV6(state.ScriptId, script.ScriptHash, _zoneCoord,
                        state.ExecutionState.InstructionReadHead, state.ExecutionState.InstructionIndex,
                        state.ExecutionState.ExecutionStateCode, state._a, state._b, state._c, state._d);
                    _outboundMessages.Add(new OutboundStateMessage(message, script.ScriptHash,
                        state.LocalTimeStartTime != localTimeStartTime));
                }
            }
        }
    }
}
