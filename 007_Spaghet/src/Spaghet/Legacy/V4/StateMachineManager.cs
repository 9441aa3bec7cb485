using Bounce.Mathematics;
using Bounce.Unmanaged;
using Unity.Collections;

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

        public StateMachineManager(short3 zoneCoord, NativeList<PrivateState> state, NativeSharedIntArray scriptIdHeads)
        {
            ZoneCoord = zoneCoord;
            State = state;
            ScriptIdHeads = scriptIdHeads;
        }

        /// <summary>
        /// Frees the states and the script id heads; the manager is not used afterwards.
        /// </summary>
        public void Dispose()
        {
            if (State.IsCreated)
                State.Dispose();
            if (ScriptIdHeads.IsCreated)
                ScriptIdHeads.Dispose();
        }
    }
}
