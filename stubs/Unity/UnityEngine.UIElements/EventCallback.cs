// Stand-in for UnityEngine.UIElements.EventCallback<T> (UIElements): the handler delegate of an event.
namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);
}
