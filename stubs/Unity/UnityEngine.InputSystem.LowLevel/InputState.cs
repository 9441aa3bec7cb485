// Stand-in for InputState (Input System package): gives a stand-in control its input; the actions enabled as it comes and bound to it respond at once (one a rebinding turns back on waits for the next press), and a rebinding in progress sees it.
using System.Collections.Generic;

namespace UnityEngine.InputSystem.LowLevel
{
    public static class InputState
    {
        internal static readonly List<InputAction> s_EnabledActions = new List<InputAction>();

        /// <summary>Listeners that see each change before the actions (an interactive rebinding).</summary>
        internal static readonly List<System.Action<InputControl>> s_Listeners = new List<System.Action<InputControl>>();

        public static void Change<TValue>(InputControl<TValue> control, TValue value) where TValue : struct
        {
            control.Set(value);
            InputAction[] enabled = s_EnabledActions.ToArray();
            foreach (var listener in s_Listeners.ToArray())
                listener(control);
            foreach (InputAction action in enabled)
                if (action.IsBoundTo(control))
                    action.Process(control);
        }
    }
}
