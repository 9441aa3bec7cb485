// Stand-in for PressInteraction (Input System package): performs on the press, the release or both, as its behavior parameter says ("Press(behavior=1)": on the release); the stand-in action judges it and names it in its callbacks.
namespace UnityEngine.InputSystem.Interactions
{
    public class PressInteraction : IInputInteraction
    {
    }
}
