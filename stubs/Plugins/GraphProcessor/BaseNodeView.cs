// Stand-in for GraphProcessor.BaseNodeView (GraphProcessor plug-in, editor side): the view of one node: its title, a port view for each of the node's ports and a container for the controls its subclass adds in Enable.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor.Experimental.GraphView;
using UnityEngine.UIElements;

namespace GraphProcessor
{
    public class BaseNodeView : Node
    {
        public BaseNode nodeTarget;
        public BaseGraphView owner { get; private set; }

        public VisualElement controlsContainer { get; } = new VisualElement();

        public readonly List<PortView> inputPortViews = new List<PortView>();
        public readonly List<PortView> outputPortViews = new List<PortView>();

        public void Initialize(BaseGraphView owner, BaseNode node)
        {
            this.owner = owner;
            nodeTarget = node;
            title = node.name;
            Add(controlsContainer);
            SyncPortViews();
            Enable();
        }

        public virtual void Enable()
        {
        }

        public override Port InstantiatePort(Orientation orientation, Direction direction, Port.Capacity capacity, Type type)
        {
            return new PortView(orientation, direction, capacity, type);
        }

        /// <summary>Lists the node's ports again and makes the port views match; edges of a port that is gone go too.</summary>
        public void ForceUpdatePorts()
        {
            nodeTarget.UpdateAllPorts();
            SyncPortViews();
            owner?.RemoveEdgeViewsNotInGraph();
        }

        public PortView GetPortView(NodePort port) => inputPortViews.Concat(outputPortViews).FirstOrDefault(v => v.nodePort == port);

        void SyncPortViews()
        {
            Sync(nodeTarget.inputPorts, inputPortViews, inputContainer, Direction.Input);
            Sync(nodeTarget.outputPorts, outputPortViews, outputContainer, Direction.Output);
        }

        void Sync(NodePortContainer ports, List<PortView> views, VisualElement container, Direction direction)
        {
            var kept = new List<PortView>();
            foreach (var port in ports)
            {
                var view = views.FirstOrDefault(v => v.nodePort == port);
                if (view == null)
                {
                    var capacity = port.portData.acceptMultipleEdges ? Port.Capacity.Multi : Port.Capacity.Single;
                    view = (PortView)InstantiatePort(Orientation.Horizontal, direction, capacity, port.portData.displayType);
                    view.nodePort = port;
                    view.owner = this;
                }
                view.portName = port.portData.displayName;
                kept.Add(view);
            }
            views.Clear();
            views.AddRange(kept);
            container.Clear();
            foreach (var view in kept)
                container.Add(view);
        }
    }
}
