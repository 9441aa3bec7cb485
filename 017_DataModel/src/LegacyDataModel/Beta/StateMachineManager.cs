using static BrSerialize;
using Bounce.Unmanaged;
using Unity.Collections;

namespace Spaghet.Legacy.Beta
{
    /// <summary>
    /// The beta manager of a zone's script states, kept only so beta boards can be read and
    /// upgraded to V4: its script id heads are handed over whole, its states are looked up by
    /// script id. Stored as the script id heads followed by a count and that many states (each
    /// state carries its own script id).
    /// </summary>
    public class StateMachineManager
    {
        public NativeHashMap<UniqueScriptId, PrivateState> State;
        private NativeSharedIntArray _scriptIdHeads;

        public static void Deserialize(Reader reader, ref StateMachineManager manager)
        {
            manager?.Dispose();
            manager = new StateMachineManager();
            reader.ReadCollection(out manager._scriptIdHeads);
            reader.Read(out int stateCount);
            manager.State = new NativeHashMap<UniqueScriptId, PrivateState>(stateCount, Allocator.Persistent);
            for (var i = 0; i < stateCount; i++)
            {
                reader.Read(out PrivateState state);
                manager.State[state.ScriptId] = state;
            }
        }

        /// <summary>
        /// Hands the script id heads over to the caller, who disposes them; this manager no longer
        /// holds them.
        /// </summary>
        public NativeSharedIntArray StealScriptIdHeads()
        {
            var heads = _scriptIdHeads;
            _scriptIdHeads = default;
            return heads;
        }

        public void Dispose()
        {
            if (State.IsCreated)
            {
                State.Dispose();
            }
            if (_scriptIdHeads.IsCreated)
            {
                _scriptIdHeads.Dispose();
            }
        }
    }
}
