// Stand-in for InputDevice (Input System package): a stand-in device, a named set of controls; the devices made so far are the system's devices.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class InputDevice : InputControl
    {
        internal static readonly List<InputDevice> s_Devices = new List<InputDevice>();

        internal readonly Dictionary<string, InputControl> m_Controls = new Dictionary<string, InputControl>(System.StringComparer.OrdinalIgnoreCase);

        internal InputDevice(string name)
        {
            m_Name = name;
            m_Device = this;
            s_Devices.Add(this);
        }

        internal override object BoxedValue => null;

        internal override float Magnitude => 0f;

        internal T Add<T>(string controlName) where T : InputControl, new()
        {
            var control = new T { m_Name = controlName, m_Device = this };
            m_Controls[controlName] = control;
            return control;
        }

        /// <summary>The named control; a device with keys (the keyboard) makes a button for a key name it has not seen yet.</summary>
        internal virtual InputControl GetControl(string controlName) => m_Controls.TryGetValue(controlName, out var c) ? c : null;

        /// <summary>The control under its name in binding paths, e.g. Keyboard.current["space"]: how a test or the start gives the stand-in device input.</summary>
        public InputControl this[string path] => GetControl(path) ?? throw new System.Collections.Generic.KeyNotFoundException($"Cannot find control '{path}' on {name}");

        /// <summary>The device a binding path's "&lt;Layout&gt;" names.</summary>
        internal static InputDevice Find(string layout)
        {
            if (string.Equals(layout, "Mouse", System.StringComparison.OrdinalIgnoreCase) || string.Equals(layout, "Pointer", System.StringComparison.OrdinalIgnoreCase))
                return Mouse.current;
            if (string.Equals(layout, "Keyboard", System.StringComparison.OrdinalIgnoreCase))
                return Keyboard.current;
            foreach (var d in s_Devices)
                if (string.Equals(d.name, layout, System.StringComparison.OrdinalIgnoreCase))
                    return d;
            return null;
        }
    }
}
