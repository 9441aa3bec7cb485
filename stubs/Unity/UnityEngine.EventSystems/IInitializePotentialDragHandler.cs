// Stand-in for IInitializePotentialDragHandler (Unity UI package): receives a press that may become a drag.
namespace UnityEngine.EventSystems
{
    public interface IInitializePotentialDragHandler : IEventSystemHandler
    {
        void OnInitializePotentialDrag(PointerEventData eventData);
    }
}
