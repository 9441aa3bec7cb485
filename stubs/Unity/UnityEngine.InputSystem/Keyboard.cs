// Stand-in for Keyboard (Input System package): the stand-in keyboard; a key is a button named as in binding paths ("w", "leftShift", "escape"), holding what it was last given (InputState.Change).
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard : InputDevice
    {
        private static Keyboard s_Current;

        private Keyboard() : base("Keyboard")
        {
        }

        public static Keyboard current => s_Current ??= new Keyboard();

        internal override InputControl GetControl(string controlName) => base.GetControl(controlName) ?? Add<ButtonControl>(controlName);
    }
}
