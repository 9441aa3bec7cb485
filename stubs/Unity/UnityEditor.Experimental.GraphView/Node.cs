// Stand-in for UnityEditor.Experimental.GraphView.Node (editor GraphView): plain; a title and the containers holding its input and output ports.
using System;
using UnityEngine.UIElements;

namespace UnityEditor.Experimental.GraphView
{
    public class Node : VisualElement
    {
        public virtual string title { get; set; }

        public VisualElement inputContainer { get; } = new VisualElement();
        public VisualElement outputContainer { get; } = new VisualElement();

        public Node()
        {
            Add(inputContainer);
            Add(outputContainer);
        }

        public virtual Port InstantiatePort(Orientation orientation, Direction direction, Port.Capacity capacity, Type type)
        {
            return Port.Create<Edge>(orientation, direction, capacity, type);
        }
    }
}
