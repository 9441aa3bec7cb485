// Stand-in for IPointerExitHandler (Unity UI package): receives the pointer leaving.
namespace UnityEngine.EventSystems
{
    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }
}
