// Stand-in for UnityEngine.UIElements.IMGUIContainer (UIElements): keeps its IMGUI handler; Draw() runs it in one pass of the IMGUI stand-ins.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class IMGUIContainer : VisualElement
    {
        public Action onGUIHandler { get; set; }

        public IMGUIContainer(Action onGUIHandler = null)
        {
            this.onGUIHandler = onGUIHandler;
        }

        /// <summary>One repaint of the container: returns what the handler drew.</summary>
        public List<string> Draw() => GUIDriver.Pass(() => onGUIHandler?.Invoke());
    }
}
