// Stand-in for IInputInteraction (Input System package): an interaction (tap, hold, multi-tap) that an action's callback names.
namespace UnityEngine.InputSystem
{
    public interface IInputInteraction
    {
    }
}
