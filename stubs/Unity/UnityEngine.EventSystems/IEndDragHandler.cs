// Stand-in for IEndDragHandler (Unity UI package): receives the end of a drag.
namespace UnityEngine.EventSystems
{
    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
