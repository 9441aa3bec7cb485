// Stand-in for HoldInteraction (Input System package): a press held for the hold time (InputSettings.defaultHoldTime), judged when it is released; the stand-in action judges it and names it in its callbacks.
namespace UnityEngine.InputSystem.Interactions
{
    public class HoldInteraction : IInputInteraction
    {
    }
}
