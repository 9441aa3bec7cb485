// Stand-in for UnityEngine.Input (engine core, legacy input): reads the Input System stand-in devices (Keyboard.current, Mouse.current), so keys and the mouse are pressed only when those are given input (InputState.Change).
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    public static class Input
    {
        public static Vector3 mousePosition => Mouse.current.position.ReadValue();

        public static bool GetKey(KeyCode key) => Key(key)?.isPressed ?? false;

        public static bool GetKeyDown(KeyCode key) => Key(key)?.wasPressedThisFrame ?? false;

        public static bool GetKeyUp(KeyCode key) => Key(key)?.wasReleasedThisFrame ?? false;

        public static bool GetMouseButton(int button) => MouseButton(button)?.isPressed ?? false;

        public static bool GetMouseButtonDown(int button) => MouseButton(button)?.wasPressedThisFrame ?? false;

        public static bool GetMouseButtonUp(int button) => MouseButton(button)?.wasReleasedThisFrame ?? false;

        /// <summary>"Mouse X" and "Mouse Y" are the mouse delta; other axes read 0.</summary>
        public static float GetAxisRaw(string axisName)
        {
            Vector2 delta = Mouse.current.delta.ReadValue();
            return axisName == "Mouse X" ? delta.x : axisName == "Mouse Y" ? delta.y : 0f;
        }

        private static ButtonControl MouseButton(int button) =>
            button == 0 ? Mouse.current.leftButton : button == 1 ? Mouse.current.rightButton : button == 2 ? Mouse.current.middleButton : null;

        /// <summary>The keyboard key under its binding-path name: Alpha0 is "0", Return "enter", KeypadEnter "numpadEnter", LeftShift "leftShift".</summary>
        private static ButtonControl Key(KeyCode key)
        {
            string name = key.ToString();
            if (key == KeyCode.None) return null;
            if (key == KeyCode.Return) name = "enter";
            else if (name.StartsWith("Alpha")) name = name.Substring(5);
            else if (name.StartsWith("Keypad")) name = "numpad" + name.Substring(6);
            else name = char.ToLowerInvariant(name[0]) + name.Substring(1);
            return (ButtonControl)Keyboard.current.GetControl(name);
        }
    }
}
