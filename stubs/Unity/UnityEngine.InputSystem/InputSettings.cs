// Stand-in for InputSettings (Input System package): the system's settings, plain; keeps the times and press point that the stand-in's interactions and buttons use.
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public class InputSettings : ScriptableObject
    {
        public float defaultTapTime { get; set; } = 0.2f;
        public float defaultHoldTime { get; set; } = 0.4f;
        public float multiTapDelayTime { get; set; } = 0.75f;
        public float defaultButtonPressPoint { get; set; } = 0.5f;
    }
}
