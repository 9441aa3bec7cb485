// Stand-in for GraphProcessor.BaseEdgeConnectorListener (GraphProcessor plug-in, editor side): what happens when the user drops a dragged edge: on a port it is connected in the graph view.
using UnityEditor.Experimental.GraphView;
using UnityEngine;

namespace GraphProcessor
{
    public class BaseEdgeConnectorListener
    {
        protected BaseGraphView graphView;

        public BaseEdgeConnectorListener(BaseGraphView graphView)
        {
            this.graphView = graphView;
        }

        /// <summary>The edge is dropped on empty canvas; the base listener leaves it.</summary>
        public virtual void OnDropOutsidePort(Edge edge, Vector2 position)
        {
        }

        /// <summary>The edge is dropped between two ports: it is connected.</summary>
        public virtual void OnDrop(GraphView graphView, Edge edge)
        {
            this.graphView.Connect(edge as EdgeView);
        }
    }
}
