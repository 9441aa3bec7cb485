// Stand-in for UnityEngine.UIElements.DetachFromPanelEvent (UIElements): sent to an element and each element under it when it leaves a tree shown in a panel.
namespace UnityEngine.UIElements
{
    public class DetachFromPanelEvent
    {
    }
}
