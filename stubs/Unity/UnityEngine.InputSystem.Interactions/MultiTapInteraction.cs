// Stand-in for MultiTapInteraction (Input System package): a second tap within the multi-tap delay (InputSettings.multiTapDelayTime); the stand-in action judges it and names it in its callbacks.
namespace UnityEngine.InputSystem.Interactions
{
    public class MultiTapInteraction : IInputInteraction
    {
    }
}
