// Stand-in for ButtonControl (Input System package): a button of a stand-in device; pressed at or above the press point, and it knows the frame it was last pressed and released in (input given between frames belongs to the next frame).
using UnityEngine.LowLevel;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        private int m_PressedFrame = -1;
        private int m_ReleasedFrame = -1;

        public bool isPressed => m_Value >= InputSystem.settings.defaultButtonPressPoint;

        public bool wasPressedThisFrame => isPressed && m_PressedFrame == Time.frameCount;

        public bool wasReleasedThisFrame => !isPressed && m_ReleasedFrame == Time.frameCount;

        internal override float Magnitude => m_Value;

        internal override void Set(float value)
        {
            bool was = isPressed;
            base.Set(value);
            int frame = PlayerLoop.InFrame ? Time.frameCount : Time.frameCount + 1;
            if (!was && isPressed) m_PressedFrame = frame;
            else if (was && !isPressed) m_ReleasedFrame = frame;
        }
    }
}
