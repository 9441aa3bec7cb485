/*
 * Holds an immutable snapshot of one script's execution: which script in which zone, two
 * instruction positions, a state code and four 64-bit state words. It can be built from raw parts
 * or converted from a StateMessageV6, and is read-only once built.
 */
using System.Runtime.CompilerServices;
using Bounce.Mathematics;

namespace Spaghet.Runtime
{
    public readonly struct StateMessage
    {
        public readonly QualifiedScriptId QualifiedScriptId;
        public readonly ushort InstructionReadHead;
        public readonly ushort InstructionIndex;

        public readonly ushort ExecutionStateCode;
        /// <summary>
        /// The four state words are stored exactly as passed in, and nothing here interprets them.
        /// </summary>
        public readonly ulong StateA;
        public readonly ulong StateB;
        public readonly ulong StateC;
        public readonly ulong StateD;

        public StateMessage(UniqueScriptId scriptId, short3 zoneCoord, ushort instructionReadHead, ushort instructionIndex, ushort executionStateCode, ulong stateA, ulong stateB, ulong stateC, ulong stateD)
        {
            // The caller passes the script id and zone coordinate separately, and they are
            // combined into one qualified id here.
            QualifiedScriptId = new QualifiedScriptId(scriptId, zoneCoord);
            InstructionReadHead = instructionReadHead;
            InstructionIndex = instructionIndex;
            ExecutionStateCode = executionStateCode;
            StateA = stateA;
            StateB = stateB;
            StateC = stateC;
            StateD = stateD;
        }

        /// <summary>
        /// Drops the script hash of a V6 message; every other field is copied unchanged.
        /// </summary>
        public StateMessage(in StateMessageV6 src)
        {
            // The qualified id is copied whole from the source rather than rebuilt from its parts.
            QualifiedScriptId = src.QualifiedScriptId;
            InstructionReadHead = src.InstructionReadHead;
            InstructionIndex = src.InstructionIndex;
            ExecutionStateCode = src.ExecutionStateCode;
            StateA = src.StateA;
            StateB = src.StateB;
            StateC = src.StateC;
            StateD = src.StateD;
        }
    }
}
