// Stand-in for InputAction (Input System package): an action bound to device controls; it fires only when a stand-in device is given input (InputState.Change). A button press starts and performs it, the release cancels it; a value action performs on each change and cancels at rest; a binding's interactions (tap, hold, multi-tap) are judged when the press is released (a multi-tap driving the action stays started between its taps, canceled by a press after the tap delay), a press interaction performs on the press, the release or both (its behavior); an exception of a callback is logged and the action goes on.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Interactions;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public sealed class InputAction
    {
        public struct CallbackContext
        {
            internal InputAction m_Action;
            internal InputActionPhase m_Phase;
            internal IInputInteraction m_Interaction;
            internal InputControl m_Control;
            internal double m_Duration;

            public InputAction action => m_Action;
            public InputActionPhase phase => m_Phase;
            public IInputInteraction interaction => m_Interaction;
            public InputControl control => m_Control;

            /// <summary>Seconds since the press that started the action.</summary>
            public double duration => m_Duration;
            public bool started => m_Phase == InputActionPhase.Started;
            public bool performed => m_Phase == InputActionPhase.Performed;
            public bool canceled => m_Phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct => m_Action?.ReadValue<TValue>() ?? default;
        }

        internal InputActionMap m_ActionMap;
        internal string m_Name;
        internal string m_Id;
        internal InputActionType m_Type;
        internal string m_Interactions;
        internal readonly List<InputBinding> m_Bindings = new List<InputBinding>();

        private InputActionPhase m_Phase = InputActionPhase.Disabled;
        private float m_PressTime;
        private float m_LastTapTime = float.NegativeInfinity;
        private int m_TapCount;

        internal InputAction(string name, InputActionType type)
        {
            m_Name = name;
            m_Type = type;
        }

        public string name => m_Name;

        public InputActionMap actionMap => m_ActionMap;

        public IReadOnlyList<InputBinding> bindings => m_Bindings;

        public bool enabled => m_Phase != InputActionPhase.Disabled;

        public InputActionPhase phase => m_Phase;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>
        /// No initial state check is made here, so a Value action whose control is already actuated
        /// when it is enabled keeps waiting until that control gets new input, unlike the package,
        /// which checks the state on enable and can start and perform at once.
        /// </summary>
        public void Enable()
        {
            if (enabled) return;
            m_Phase = InputActionPhase.Waiting;
            InputState.s_EnabledActions.Add(this);
        }

        /// <summary>An action in progress is canceled first.</summary>
        public void Disable()
        {
            if (!enabled) return;
            Reset();
            m_Phase = InputActionPhase.Disabled;
            InputState.s_EnabledActions.Remove(this);
        }

        /// <summary>Cancels an action in progress and waits for input again.</summary>
        public void Reset()
        {
            if (m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed)
                Fire(canceled, InputActionPhase.Canceled, FirstInteraction(null), null);
            if (enabled) m_Phase = InputActionPhase.Waiting;
            m_TapCount = 0;
        }

        /// <summary>The value of the most actuated binding (a composite gives the value of its parts).</summary>
        public TValue ReadValue<TValue>() where TValue : struct => CurrentValue(out _) is TValue v ? v : default;

        public bool IsPressed() => enabled && Actuation() >= InputSystem.settings.defaultButtonPressPoint;

        private object CurrentValue(out float magnitude)
        {
            object best = null;
            magnitude = -1f;
            for (int i = 0; i < m_Bindings.Count; i++)
            {
                InputBinding b = m_Bindings[i];
                if (b.isPartOfComposite) continue;
                object value;
                float m;
                if (b.isComposite)
                    value = CompositeValue(i, out m);
                else
                {
                    InputControl c = Resolve(b.effectivePath);
                    if (c == null) continue;
                    value = c.BoxedValue;
                    m = c.Magnitude;
                }
                if (m > magnitude)
                {
                    magnitude = m;
                    best = value;
                }
            }
            if (magnitude < 0f) magnitude = 0f;
            return best;
        }

        private float Actuation()
        {
            CurrentValue(out float m);
            return m;
        }

        /// <summary>2DVector/Dpad (up, down, left, right), 1DAxis/Axis (negative, positive) and the one- and two-modifier buttons.</summary>
        private object CompositeValue(int index, out float magnitude)
        {
            var parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            for (int i = index + 1; i < m_Bindings.Count && m_Bindings[i].isPartOfComposite; i++)
            {
                InputControl c = Resolve(m_Bindings[i].effectivePath);
                float v = c?.Magnitude ?? 0f;
                parts[m_Bindings[i].name] = parts.TryGetValue(m_Bindings[i].name, out float prev) ? Math.Max(prev, v) : v;
            }
            float P(string n) => parts.TryGetValue(n, out float v) ? v : 0f;
            string kind = m_Bindings[index].path ?? "";
            int paren = kind.IndexOf('(');
            if (paren >= 0) kind = kind.Substring(0, paren);
            switch (kind.ToLowerInvariant())
            {
                case "2dvector":
                case "dpad":
                    var v2 = new Vector2(P("right") - P("left"), P("up") - P("down"));
                    if (v2.magnitude > 1f) v2 = v2.normalized;
                    magnitude = v2.magnitude;
                    return v2;
                case "1daxis":
                case "axis":
                    float axis = P("positive") - P("negative");
                    magnitude = Math.Abs(axis);
                    return axis;
                default:
                    bool modifiers = (parts.ContainsKey("modifier") ? P("modifier") >= 0.5f : true)
                                     && (parts.ContainsKey("modifier1") ? P("modifier1") >= 0.5f : true)
                                     && (parts.ContainsKey("modifier2") ? P("modifier2") >= 0.5f : true);
                    float button = modifiers ? Math.Max(P("button"), P("binding")) : 0f;
                    magnitude = button;
                    return button;
            }
        }

        /// <summary>"&lt;Layout&gt;/control" to the stand-in device's control; null when no such device is made.</summary>
        internal static InputControl Resolve(string path)
        {
            if (string.IsNullOrEmpty(path) || path[0] != '<') return null;
            int close = path.IndexOf('>');
            int slash = path.IndexOf('/', close + 1);
            if (close < 0 || slash < 0) return null;
            InputDevice device = InputDevice.Find(path.Substring(1, close - 1));
            return device?.GetControl(path.Substring(slash + 1));
        }

        internal bool IsBoundTo(InputControl control)
        {
            foreach (InputBinding b in m_Bindings)
                if (!b.isComposite && Resolve(b.effectivePath) == control)
                    return true;
            return false;
        }

        /// <summary>The interactions named by the action and its bindings, in order, with their parameters: "Press(behavior=1)".</summary>
        private List<string> Interactions()
        {
            var items = new List<string>();
            void Add(string list)
            {
                if (string.IsNullOrEmpty(list)) return;
                int depth = 0, from = 0;
                for (int i = 0; i <= list.Length; i++)
                {
                    if (i < list.Length && list[i] == '(') depth++;
                    else if (i < list.Length && list[i] == ')') depth--;
                    else if (i == list.Length || (depth == 0 && (list[i] == ',' || list[i] == ';')))
                    {
                        string item = list.Substring(from, i - from).Trim();
                        if (item.Length > 0 && !items.Exists(x => Name(x) == Name(item))) items.Add(item);
                        from = i + 1;
                    }
                }
            }
            Add(m_Interactions);
            foreach (InputBinding b in m_Bindings) Add(b.interactions);
            return items;
        }

        /// <summary>The interaction's name in lower case, without its parameters.</summary>
        private static string Name(string interaction)
        {
            int paren = interaction.IndexOf('(');
            return (paren >= 0 ? interaction.Substring(0, paren) : interaction).Trim().ToLowerInvariant();
        }

        /// <summary>A press interaction's behavior: 0 performs on the press, 1 on the release, 2 on both.</summary>
        private static int PressBehavior(string interaction)
        {
            int at = interaction.IndexOf("behavior=", StringComparison.OrdinalIgnoreCase);
            return at >= 0 && at + 9 < interaction.Length ? interaction[at + 9] - '0' : 0;
        }

        private static IInputInteraction Make(string interaction)
        {
            switch (Name(interaction))
            {
                case "tap": return new TapInteraction();
                case "hold": return new HoldInteraction();
                case "multitap": return new MultiTapInteraction();
                case "press": return new PressInteraction();
                default: return null;
            }
        }

        private IInputInteraction FirstInteraction(List<string> names)
        {
            names ??= Interactions();
            return names.Count > 0 ? Make(names[0]) : null;
        }

        /// <summary>Called by InputState.Change when one of the action's controls was given input.</summary>
        internal void Process(InputControl control)
        {
            if (!enabled) return;
            float pressPoint = InputSystem.settings.defaultButtonPressPoint;
            float actuation = Actuation();
            // The interactions of every binding are merged and apply to input from any binding,
            // unlike the package, where a binding's interactions apply only to input through that
            // binding.
            List<string> interactions = Interactions();
            bool inProgress = m_Phase == InputActionPhase.Started || m_Phase == InputActionPhase.Performed;

            if (interactions.Count > 0)
            {
                float now = Time.realtimeSinceStartup;
                // A multi-tap driving the action stays started between its taps; a press after the tap delay starts anew.
                if (m_Phase == InputActionPhase.Started && Name(interactions[0]) == "multitap" && m_LastTapTime >= m_PressTime && actuation >= pressPoint)
                {
                    if (now - m_LastTapTime <= InputSystem.settings.multiTapDelayTime)
                    {
                        m_PressTime = now;
                        return;
                    }
                    Fire(canceled, InputActionPhase.Canceled, Make(interactions[0]), control);
                    inProgress = false;
                }
                if (!inProgress && actuation >= pressPoint)
                {
                    Fire(started, InputActionPhase.Started, Make(interactions[0]), control);
                    if (Name(interactions[0]) == "press" && PressBehavior(interactions[0]) != 1)
                        Fire(performed, InputActionPhase.Performed, Make(interactions[0]), control);
                }
                else if (inProgress && actuation < pressPoint)
                {
                    InputSettings s = InputSystem.settings;
                    float held = now - m_PressTime;
                    // Parameters such as duration or pressPoint in an interaction string are
                    // ignored here; tap, hold and multi-tap times come only from
                    // InputSystem.settings, unlike the package, which honors them.
                    bool tap = held <= s.defaultTapTime;
                    m_TapCount = tap && m_PressTime - m_LastTapTime <= s.multiTapDelayTime ? m_TapCount + 1 : (tap ? 1 : 0);
                    if (tap) m_LastTapTime = now;
                    foreach (string item in interactions)
                    {
                        string n = Name(item);
                        // A hold is judged only on the release in this stub, while the package
                        // performs it as soon as the hold time passes with the control still
                        // pressed.
                        if ((n == "tap" && tap) || (n == "multitap" && tap && m_TapCount >= 2) || (n == "hold" && held >= s.defaultHoldTime)
                            || (n == "press" && PressBehavior(item) != 0))
                        {
                            if (n == "multitap") m_TapCount = 0;
                            Fire(performed, InputActionPhase.Performed, Make(item), control);
                            if (n == "hold") Fire(canceled, InputActionPhase.Canceled, Make(item), control);
                            m_Phase = InputActionPhase.Waiting;
                            return;
                        }
                    }
                    if (tap && Name(interactions[0]) == "multitap") return;
                    Fire(canceled, InputActionPhase.Canceled, Make(interactions[0]), control);
                    m_Phase = InputActionPhase.Waiting;
                }
                return;
            }

            if (m_Type == InputActionType.PassThrough)
            {
                Fire(performed, InputActionPhase.Performed, null, control);
                m_Phase = InputActionPhase.Waiting;
            }
            else if (m_Type == InputActionType.Button)
            {
                if (!inProgress && actuation >= pressPoint)
                {
                    Fire(started, InputActionPhase.Started, null, control);
                    Fire(performed, InputActionPhase.Performed, null, control);
                }
                else if (inProgress && actuation < pressPoint)
                {
                    Fire(canceled, InputActionPhase.Canceled, null, control);
                    m_Phase = InputActionPhase.Waiting;
                }
            }
            else if (actuation > 0f)
            {
                if (!inProgress) Fire(started, InputActionPhase.Started, null, control);
                Fire(performed, InputActionPhase.Performed, null, control);
            }
            else if (inProgress)
            {
                Fire(canceled, InputActionPhase.Canceled, null, control);
                m_Phase = InputActionPhase.Waiting;
            }
        }

        private void Fire(Action<CallbackContext> callbacks, InputActionPhase phase, IInputInteraction interaction, InputControl control)
        {
            float now = Time.realtimeSinceStartup;
            if (phase == InputActionPhase.Started) m_PressTime = now;
            m_Phase = phase;
            if (callbacks == null) return;
            var context = new CallbackContext { m_Action = this, m_Phase = phase, m_Interaction = interaction, m_Control = control, m_Duration = now - m_PressTime };
            // As the engine does, a callback that throws is logged and the others, and the action, go on.
            foreach (Action<CallbackContext> callback in callbacks.GetInvocationList())
            {
                try
                {
                    callback(context);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public override string ToString() => m_ActionMap != null ? m_ActionMap.name + "/" + m_Name : m_Name;
    }
}
