// Stand-in for GraphProcessor.PortView (GraphProcessor plug-in, editor side): the drawn port of one NodePort of a node.
using System;
using UnityEditor.Experimental.GraphView;

namespace GraphProcessor
{
    public class PortView : Port
    {
        public NodePort nodePort { get; internal set; }
        public BaseNodeView owner { get; internal set; }

        public string fieldName => nodePort.fieldName;
        public PortData portData => nodePort.portData;

        public PortView(Orientation orientation, Direction direction, Capacity capacity, Type type)
            : base(orientation, direction, capacity, type)
        {
        }
    }
}
