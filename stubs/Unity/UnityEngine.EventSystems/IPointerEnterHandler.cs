// Stand-in for IPointerEnterHandler (Unity UI package): receives the pointer entering.
namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }
}
