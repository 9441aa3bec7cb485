// Stand-in for IBeginDragHandler (Unity UI package): receives the start of a drag.
namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
