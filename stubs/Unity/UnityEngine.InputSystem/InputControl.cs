// Stand-in for InputControl (Input System package): a control of a stand-in device; keeps the value it was last given (InputState.Change) and tells the enabled actions bound to it.
namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        internal InputDevice m_Device;
        internal string m_Name;

        public string name => m_Name;

        public InputDevice device => m_Device;

        /// <summary>The control path, e.g. "/Mouse/leftButton".</summary>
        public string path => m_Device == null || m_Device == this ? "/" + m_Name : "/" + m_Device.name + "/" + m_Name;

        /// <summary>The value as an object, for actions of any value type.</summary>
        internal abstract object BoxedValue { get; }

        /// <summary>How far the control is actuated: 0 at rest.</summary>
        internal abstract float Magnitude { get; }

        public override string ToString() => path;
    }
}
