/*
 * Edge connector listener for the state machine view: an edge released anywhere other than on a
 * port is disconnected through the graph view.
 */
using GraphProcessor;
using UnityEditor.Experimental.GraphView;
using UnityEngine;

namespace BrDataFormat
{
    public class StateMachineEdgeConnectionListener : BaseEdgeConnectorListener
    {
        public StateMachineEdgeConnectionListener(StateMachineGraphView graphView) : base(graphView)
        {
        }

        public override void OnDropOutsidePort(Edge edge, Vector2 position)
        {
            graphView.Disconnect(edge as EdgeView, true);
        }
    }
}
