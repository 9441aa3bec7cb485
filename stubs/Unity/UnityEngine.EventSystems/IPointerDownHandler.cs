// Stand-in for IPointerDownHandler (Unity UI package): receives a pointer press.
namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }
}
