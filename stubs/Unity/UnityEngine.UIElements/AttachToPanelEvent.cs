// Stand-in for UnityEngine.UIElements.AttachToPanelEvent (UIElements): sent to an element and each element under it when it joins a tree shown in a panel.
namespace UnityEngine.UIElements
{
    public class AttachToPanelEvent
    {
    }
}
