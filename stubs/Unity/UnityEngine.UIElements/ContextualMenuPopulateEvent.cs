// Stand-in for UnityEngine.UIElements.ContextualMenuPopulateEvent (UIElements): plain; the menu being filled, the element clicked and the click point in it.
namespace UnityEngine.UIElements
{
    public class ContextualMenuPopulateEvent
    {
        public DropdownMenu menu { get; }
        public VisualElement currentTarget { get; }
        public Vector2 localMousePosition { get; }

        public ContextualMenuPopulateEvent(DropdownMenu menu, VisualElement target, Vector2 localMousePosition)
        {
            this.menu = menu;
            currentTarget = target;
            this.localMousePosition = localMousePosition;
        }
    }
}
