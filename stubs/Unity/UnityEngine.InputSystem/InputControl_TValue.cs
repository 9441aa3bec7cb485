// Stand-in for InputControl<TValue> (Input System package): a control with a value of one type; keeps the value it was last given.
namespace UnityEngine.InputSystem
{
    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        internal TValue m_Value;

        public TValue ReadValue() => m_Value;

        internal override object BoxedValue => m_Value;

        internal virtual void Set(TValue value) => m_Value = value;
    }
}
