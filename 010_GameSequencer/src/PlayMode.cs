/*
 * Keeps the session's play mode as a singleton state machine with three states: free roam,
 * turn-based and cutscene. Each state carries its label text. The static RequestStateChange
 * methods switch state only when an instance exists and the target differs from the current state.
 * After switching, they push the new id to BoardSessionManager.
 */
using DataModel;
using UnityEngine;

public class PlayMode : SingletonStateMBehaviour<PlayMode, PlayMode.State>
{
    public static class Ids
    {
        /// <summary>
        /// These byte ids are the keys the states are registered under and the values pushed to the
        /// board session.
        /// </summary>
        public static byte FreeRoam = 0;
        public static byte TurnBased = 1;
        public static byte Cutscene = 2;
    }

    public static byte CurrentStateId
    {
        get
        {
            // Reports FreeRoam when no instance exists.
            return HasInstance ? Instance.CurrentState.ID : Ids.FreeRoam;
        }
    }

    protected override void OnSetupInternals()
    {
        Noisy = false;
        AddState<FreeRoam>(Ids.FreeRoam, defaultState: true);
        AddState<TurnBased>(Ids.TurnBased);
        AddState<Cutscene>(Ids.Cutscene);
    }

    public abstract class State : BaseState
    {
        public readonly string UIText;

        public State(string uiText)
        {
            UIText = uiText;
        }
    }

    public class FreeRoam : State
    {
        public FreeRoam() : base("Exploration Mode")
        {
        }
    }

    public class TurnBased : State
    {
        public TurnBased() : base("Initiative Mode")
        {
        }
    }

    public class Cutscene : State
    {
        public Cutscene() : base("Cutscene Mode")
        {
        }
    }
    
    public static void RequestStateChange<T>() where T : State
    {
        State state = InstanceOrNull?.CurrentState;
        if (state != null && !state.Is<T>())
        {
            state.SwitchState<T>();
            // The id is read after the switch, so the pushed value is the id of the state just
            // entered.
            BoardSessionManager.PushLocalPlayMode(Instance.CurrentState.ID);
        }
    }

    public static void RequestStateChange(byte id)
    {
        State state = InstanceOrNull?.CurrentState;
        if (state != null && state.ID != id)
        {
            state.SwitchState(id);
            BoardSessionManager.PushLocalPlayMode(id);
        }
    }
}
