using Unity.Collections;

namespace Spaghet.Runtime
{
    /// <summary>
    /// The data structure representing a state message exchanged with Spaghet.
    /// </summary>
    public readonly struct StateMessageV5
    {
        /// <summary>
        /// The unique id of the recipient of a state message. 
        /// </summary>
        public readonly QualifiedScriptId QualifiedScriptId;

        /// <remarks>For internal use; the value is serailized but not guaranteed to be the true read head when the message is received</remarks>
        public readonly ushort InstructionReadHead;
        /// <summary>
        /// The instruction to step to when this message is received.
        /// </summary>
        public readonly ushort InstructionIndex;
        /// <summary>
        /// An arbitrary code that will be copied into the object's execution state.
        /// </summary>
        public readonly ushort ExecutionStateCode;
        /// <summary>
        /// These values are passed to Spaghet from the object that the state message was sent.
        /// </summary>
        public readonly ulong StateA;
        /// <inheritdoc cref="StateA"/>
        public readonly ulong StateB;
        /// <inheritdoc cref="StateA"/>
        public readonly ulong StateC;
        /// <inheritdoc cref="StateA"/>
        public readonly ulong StateD;
    }
}
