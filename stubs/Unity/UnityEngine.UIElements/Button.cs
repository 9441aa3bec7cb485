// Stand-in for UnityEngine.UIElements.Button (UIElements): keeps its text; Click() calls its clicked action as a press would (an exception of it is logged, as the event dispatcher does).
using System;

namespace UnityEngine.UIElements
{
    public class Button : VisualElement
    {
        public string text { get; set; }

        public event Action clicked;

        public Button(Action clickEvent = null)
        {
            if (clickEvent != null)
                clicked += clickEvent;
        }

        /// <summary>The user presses the button.</summary>
        public void Click()
        {
            try
            {
                clicked?.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
