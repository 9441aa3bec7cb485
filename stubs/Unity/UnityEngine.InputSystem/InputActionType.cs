// Stand-in for InputActionType (Input System package): how an action responds to its controls.
namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough
    }
}
