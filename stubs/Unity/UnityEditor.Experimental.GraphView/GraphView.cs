// Stand-in for UnityEditor.Experimental.GraphView.GraphView (editor GraphView): plain; keeps the nodes and edges added to it in its content container, draws nothing.
using UnityEngine.UIElements;

namespace UnityEditor.Experimental.GraphView
{
    public abstract class GraphView : VisualElement
    {
        public VisualElement contentViewContainer { get; } = new VisualElement();

        protected GraphView()
        {
            Add(contentViewContainer);
        }

        public void AddElement(VisualElement graphElement) => contentViewContainer.Add(graphElement);

        public void RemoveElement(VisualElement graphElement) => contentViewContainer.Remove(graphElement);

        /// <summary>Fills the right-click menu; the view itself adds nothing.</summary>
        public virtual void BuildContextualMenu(ContextualMenuPopulateEvent evt)
        {
        }
    }
}
