// Stand-in for IEventSystemHandler (Unity UI package): base of the UI event handler interfaces.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }
}
