// Stand-in for EventSystem (Unity UI package): the UI event system, plain; keeps the current system and the selected object (which gets OnSelect/OnDeselect); nothing is drawn, so a raycast finds no UI.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private GameObject m_CurrentSelected;

        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == m_CurrentSelected) return;
            var data = new BaseEventData(this);
            if (m_CurrentSelected != null)
                foreach (IDeselectHandler h in m_CurrentSelected.GetComponents<IDeselectHandler>())
                    h.OnDeselect(data);
            m_CurrentSelected = selected;
            if (selected != null)
                foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>())
                    h.OnSelect(data);
        }

        /// <summary>Clears the results: no UI is drawn, so the pointer is over none.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();

        protected override void OnEnable()
        {
            base.OnEnable();
            if (current == null) current = this;
        }
    }
}
