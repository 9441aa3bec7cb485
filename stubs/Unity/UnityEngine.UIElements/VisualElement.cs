// Stand-in for UnityEngine.UIElements.VisualElement (UIElements): plain; keeps its children and parent, lays out nothing (coordinates are the same in every element); an element joining or leaving a panel's tree gets an AttachToPanelEvent or DetachFromPanelEvent, as do those under it.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
        readonly List<VisualElement> m_Children = new List<VisualElement>();
        readonly List<Delegate> m_Callbacks = new List<Delegate>();
        internal IPanel m_Panel;

        public VisualElement parent { get; private set; }

        /// <summary>The panel of the tree the element is in (its root's), or null.</summary>
        public IPanel panel => m_Panel ?? parent?.panel;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : new()
            => m_Callbacks.Add(callback);

        void SendToTree<TEventType>() where TEventType : new()
        {
            var evt = new TEventType();
            foreach (var callback in m_Callbacks.ToArray())
                (callback as EventCallback<TEventType>)?.Invoke(evt);
            foreach (var child in m_Children.ToArray())
                child.SendToTree<TEventType>();
        }

        public IEnumerable<VisualElement> Children() => m_Children;

        public int childCount => m_Children.Count;

        public void Add(VisualElement child)
        {
            child.parent?.Remove(child);
            child.parent = this;
            m_Children.Add(child);
            if (panel != null)
                child.SendToTree<AttachToPanelEvent>();
        }

        public void Remove(VisualElement child)
        {
            if (m_Children.Remove(child))
            {
                child.parent = null;
                if (panel != null)
                    child.SendToTree<DetachFromPanelEvent>();
            }
        }

        public void Clear()
        {
            var children = m_Children.ToArray();
            m_Children.Clear();
            foreach (var child in children)
            {
                child.parent = null;
                if (panel != null)
                    child.SendToTree<DetachFromPanelEvent>();
            }
        }

        /// <summary>No layout is computed, so a point keeps its coordinates from one element to another.</summary>
        public Vector2 ChangeCoordinatesTo(VisualElement dest, Vector2 point) => point;
    }
}
