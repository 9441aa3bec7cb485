// Stand-in for UnityEngine.UIElements.VisualElement (UIElements): plain; keeps its children and parent, lays out nothing (coordinates are the same in every element).
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
        readonly List<VisualElement> m_Children = new List<VisualElement>();

        public VisualElement parent { get; private set; }

        public IEnumerable<VisualElement> Children() => m_Children;

        public int childCount => m_Children.Count;

        public void Add(VisualElement child)
        {
            child.parent?.Remove(child);
            child.parent = this;
            m_Children.Add(child);
        }

        public void Remove(VisualElement child)
        {
            if (m_Children.Remove(child))
                child.parent = null;
        }

        public void Clear()
        {
            foreach (var child in m_Children)
                child.parent = null;
            m_Children.Clear();
        }

        /// <summary>No layout is computed, so a point keeps its coordinates from one element to another.</summary>
        public Vector2 ChangeCoordinatesTo(VisualElement dest, Vector2 point) => point;
    }
}
