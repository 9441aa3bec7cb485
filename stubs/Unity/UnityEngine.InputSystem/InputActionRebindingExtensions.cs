// Stand-in for InputActionRebindingExtensions (Input System package): binding overrides (real; saved and read back as JSON), display strings made from the bound control names, and interactive rebinding, which completes when a stand-in button is pressed (InputState.Change).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    public static class InputActionRebindingExtensions
    {
        public sealed class RebindingOperation : IDisposable
        {
            private InputAction m_Action;
            private int m_BindingIndex;
            private Action<RebindingOperation> m_OnComplete;
            private Action<RebindingOperation> m_OnCancel;
            private readonly List<string> m_CancelPaths = new List<string>();
            private readonly List<string> m_Excluded = new List<string>();
            private bool m_Listening;

            internal RebindingOperation(InputAction action, int bindingIndex)
            {
                m_Action = action;
                m_BindingIndex = bindingIndex;
            }

            public bool started { get; private set; }
            public bool completed { get; private set; }
            public bool canceled { get; private set; }

            /// <summary>No control type is asked for: any button will do.</summary>
            public string expectedControlType => null;

            public RebindingOperation OnComplete(Action<RebindingOperation> callback)
            {
                m_OnComplete = callback;
                return this;
            }

            public RebindingOperation OnCancel(Action<RebindingOperation> callback)
            {
                m_OnCancel = callback;
                return this;
            }

            public RebindingOperation WithCancelingThrough(string binding)
            {
                m_CancelPaths.Add(binding);
                return this;
            }

            /// <summary>Controls whose path contains the text are not taken.</summary>
            public RebindingOperation WithControlsExcluding(string path)
            {
                m_Excluded.Add(path);
                return this;
            }

            public RebindingOperation Start()
            {
                // Starts even while the action is enabled, unlike the package, which throws
                // InvalidOperationException when the action being rebound is enabled.
                if (started) return this;
                started = true;
                m_Listening = true;
                InputState.s_Listeners.Add(OnInput);
                return this;
            }

            public void Cancel()
            {
                if (!m_Listening) return;
                Stop();
                canceled = true;
                m_OnCancel?.Invoke(this);
            }

            private void Stop()
            {
                m_Listening = false;
                InputState.s_Listeners.Remove(OnInput);
            }

            private void OnInput(InputControl control)
            {
                // Only a pressed ButtonControl is taken, so sticks, axes and other value controls
                // never complete the rebinding, unlike the package, which takes any control that
                // is actuated enough and fits the expected control type.
                if (!(control is ButtonControl button) || !button.isPressed) return;
                string controlPath = "<" + control.device.name + ">/" + control.name;
                foreach (string cancel in m_CancelPaths)
                    if (string.Equals(cancel, controlPath, StringComparison.OrdinalIgnoreCase))
                    {
                        Cancel();
                        return;
                    }
                foreach (string excluded in m_Excluded)
                    if (control.path.IndexOf(excluded, StringComparison.OrdinalIgnoreCase) >= 0)
                        return;
                Stop();
                m_Action.ApplyBindingOverride(m_BindingIndex, controlPath);
                completed = true;
                m_OnComplete?.Invoke(this);
            }

            public void Dispose()
            {
                Stop();
                m_OnComplete = null;
                m_OnCancel = null;
            }
        }

        public static RebindingOperation PerformInteractiveRebinding(this InputAction action, int bindingIndex = -1) =>
            new RebindingOperation(action, bindingIndex < 0 ? 0 : bindingIndex);

        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            InputBinding b = action.m_Bindings[bindingIndex];
            b.overridePath = path;
            action.m_Bindings[bindingIndex] = b;
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex) => action.ApplyBindingOverride(bindingIndex, null);

        /// <summary>All bindings that are not composite parts, joined with " | ".</summary>
        public static string GetBindingDisplayString(this InputAction action, InputBinding.DisplayStringOptions options = default)
        {
            var parts = new List<string>();
            for (int i = 0; i < action.m_Bindings.Count; i++)
                if (!action.m_Bindings[i].isPartOfComposite)
                {
                    string s = action.GetBindingDisplayString(i, options);
                    if (s.Length > 0) parts.Add(s);
                }
            return string.Join(" | ", parts);
        }

        /// <summary>The bound control's name in words ("<Keyboard>/leftShift" gives "Left Shift"); a composite joins its parts with "/"; interactions are named in front unless left out.</summary>
        public static string GetBindingDisplayString(this InputAction action, int bindingIndex, InputBinding.DisplayStringOptions options = default)
        {
            if (bindingIndex < 0 || bindingIndex >= action.m_Bindings.Count) return "";
            InputBinding b = action.m_Bindings[bindingIndex];
            string text;
            if (b.isComposite)
            {
                var parts = new List<string>();
                for (int i = bindingIndex + 1; i < action.m_Bindings.Count && action.m_Bindings[i].isPartOfComposite; i++)
                    parts.Add(ControlDisplayName((options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? action.m_Bindings[i].path : action.m_Bindings[i].effectivePath));
                text = string.Join("/", parts);
            }
            else
                text = ControlDisplayName((options & InputBinding.DisplayStringOptions.IgnoreBindingOverrides) != 0 ? b.path : b.effectivePath);
            if ((options & InputBinding.DisplayStringOptions.DontIncludeInteractions) == 0 && !string.IsNullOrEmpty(b.interactions))
                text = b.interactions.Split('(', ',')[0] + " " + text;
            return text;
        }

        private static string ControlDisplayName(string path)
        {
            // The name is spelled from the path text alone, not from the layout's display names as
            // the package does. The first letter is raised and a space goes before each later
            // capital, so "<Gamepad>/leftStickPress" gives "Left Stick Press".
            if (string.IsNullOrEmpty(path)) return "";
            string control = path.Substring(path.LastIndexOf('/') + 1);
            var words = new System.Text.StringBuilder();
            for (int i = 0; i < control.Length; i++)
            {
                char c = control[i];
                if (i > 0 && char.IsUpper(c)) words.Append(' ');
                words.Append(i == 0 ? char.ToUpper(c, CultureInfo.InvariantCulture) : c);
            }
            return words.ToString();
        }

        /// <summary>The overridden bindings as {"bindings":[{"action":"Map/Action","id":..,"path":..,"interactions":..,"processors":..}]}.</summary>
        public static string SaveBindingOverridesAsJson(this InputActionAsset asset)
        {
            var list = new List<Dictionary<string, string>>();
            foreach (InputActionMap map in asset.actionMaps)
                foreach (InputAction action in map.actions)
                    foreach (InputBinding b in action.bindings)
                        if (!string.IsNullOrEmpty(b.overridePath))
                            list.Add(new Dictionary<string, string>
                            {
                                ["action"] = map.name + "/" + action.name, ["id"] = b.id, ["path"] = b.overridePath,
                                ["interactions"] = "", ["processors"] = ""
                            });
            return JsonSerializer.Serialize(new Dictionary<string, object> { ["bindings"] = list });
        }

        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true)
        {
            if (removeExisting)
                foreach (InputActionMap map in asset.actionMaps)
                    foreach (InputAction action in map.actions)
                        for (int i = 0; i < action.m_Bindings.Count; i++)
                            action.RemoveBindingOverride(i);
            if (string.IsNullOrEmpty(json)) return;
            using JsonDocument doc = JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("bindings", out JsonElement bindings)) return;
            foreach (JsonElement o in bindings.EnumerateArray())
            {
                InputAction action = asset.FindAction(o.GetProperty("action").GetString());
                if (action == null) continue;
                string id = o.TryGetProperty("id", out JsonElement idValue) ? idValue.GetString() : null;
                for (int i = 0; i < action.m_Bindings.Count; i++)
                    if (action.m_Bindings[i].id == id)
                        action.ApplyBindingOverride(i, o.GetProperty("path").GetString());
            }
        }
    }
}
