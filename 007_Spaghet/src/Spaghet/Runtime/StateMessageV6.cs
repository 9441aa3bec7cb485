/*
 * Immutable snapshots of a script's execution state: its qualified id, its hash, two instruction
 * positions, a state code and four 64-bit state words. One constructor builds a snapshot from raw
 * values. The other lifts a V5 message by copying its fields and adding a hash.
 * OutboundStateMessage pairs a snapshot with a second hash and a local-time reset flag.
 */
using Bounce.Mathematics;

namespace Spaghet.Runtime
{
    public readonly struct StateMessageV6
    {
        public readonly QualifiedScriptId QualifiedScriptId;
        public readonly ScriptHash ScriptHash;
        public readonly ushort InstructionReadHead;
        public readonly ushort InstructionIndex;
        public readonly ushort ExecutionStateCode;
        public readonly ulong StateA;
        public readonly ulong StateB;
        public readonly ulong StateC;
        public readonly ulong StateD;
        public StateMessageV6(UniqueScriptId scriptId, ScriptHash scriptHash, short3 zoneCoord, ushort instructionReadHead, ushort instructionIndex, ushort executionStateCode, ulong stateA, ulong stateB, ulong stateC, ulong stateD)
        {
            // The zone coordinate is merged with the script id into one qualified id and is not
            // kept as a separate field.
            QualifiedScriptId = new QualifiedScriptId(scriptId, zoneCoord);
            ScriptHash = scriptHash;
            InstructionReadHead = instructionReadHead;
            InstructionIndex = instructionIndex;
            ExecutionStateCode = executionStateCode;
            StateA = stateA;
            StateB = stateB;
            StateC = stateC;
            StateD = stateD;
        }
        /// <summary>
        /// Every V5 field is copied unchanged; the hash always comes from the caller.
        /// </summary>
        public StateMessageV6(in StateMessageV5 src, in ScriptHash scriptHash)
        {
            QualifiedScriptId = src.QualifiedScriptId;
            ScriptHash = scriptHash;
            InstructionReadHead = src.InstructionReadHead;
            InstructionIndex = src.InstructionIndex;
            ExecutionStateCode = src.ExecutionStateCode;
            StateA = src.StateA;
            StateB = src.StateB;
            StateC = src.StateC;
            StateD = src.StateD;
        }
    }
    public readonly struct OutboundStateMessage
    {
        public readonly StateMessageV6 Message;
        /// <summary>
        /// Stored separately from Message.ScriptHash; the constructor takes both as given without
        /// comparing them.
        /// </summary>
        public readonly ScriptHash ScriptHash;
        public readonly bool ResetLocalTime;
        public OutboundStateMessage(in StateMessageV6 message, in ScriptHash scriptHash, bool resetLocalTime)
        {
            Message = message;
            ScriptHash = scriptHash;
            ResetLocalTime = resetLocalTime;
        }
    }
}
