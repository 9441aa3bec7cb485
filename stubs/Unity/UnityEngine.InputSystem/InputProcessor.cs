// Stand-in for InputProcessor<TValue> (Input System package): base of value processors named on bindings.
namespace UnityEngine.InputSystem
{
    public abstract class InputProcessor<TValue> where TValue : struct
    {
        public abstract TValue Process(TValue value, InputControl control);
    }
}
