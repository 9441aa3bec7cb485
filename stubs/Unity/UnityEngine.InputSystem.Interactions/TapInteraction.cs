// Stand-in for TapInteraction (Input System package): a press and release within the tap time (InputSettings.defaultTapTime); the stand-in action judges it and names it in its callbacks.
namespace UnityEngine.InputSystem.Interactions
{
    public class TapInteraction : IInputInteraction
    {
    }
}
