// Stand-in for GraphProcessor.ToolbarView (GraphProcessor plug-in, editor side): the button bar of a graph window; its buttons are listed when it is first shown (Buttons) and call their actions when clicked.
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace GraphProcessor
{
    public class ToolbarView : VisualElement
    {
        protected BaseGraphView graphView;

        readonly List<Button> m_LeftButtons = new List<Button>();
        readonly List<Button> m_RightButtons = new List<Button>();
        bool m_ButtonsAdded;

        public ToolbarView(BaseGraphView graphView)
        {
            this.graphView = graphView;
        }

        /// <summary>The left buttons, then the right ones.</summary>
        public IReadOnlyList<Button> Buttons
        {
            get
            {
                if (!m_ButtonsAdded)
                {
                    m_ButtonsAdded = true;
                    AddButtons();
                }
                var all = new List<Button>(m_LeftButtons);
                all.AddRange(m_RightButtons);
                return all;
            }
        }

        protected virtual void AddButtons()
        {
        }

        protected Button AddButton(string name, Action callback, bool left = true)
        {
            var button = new Button(callback) { text = name };
            (left ? m_LeftButtons : m_RightButtons).Add(button);
            Add(button);
            return button;
        }
    }
}
