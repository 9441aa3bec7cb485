// Stand-in for BaseEventData (Unity UI package): data of a UI event, plain; keeps its event system, selected object and whether it was used.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        private readonly EventSystem m_EventSystem;

        public BaseEventData(EventSystem eventSystem) => m_EventSystem = eventSystem;

        public bool used { get; private set; }

        public void Use() => used = true;

        public GameObject selectedObject
        {
            get => m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null;
            set => m_EventSystem?.SetSelectedGameObject(value);
        }
    }
}
