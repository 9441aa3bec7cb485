// Stand-in for IPointerClickHandler (Unity UI package): receives a pointer click.
namespace UnityEngine.EventSystems
{
    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}
