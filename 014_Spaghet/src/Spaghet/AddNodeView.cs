using GraphProcessor;
using UnityEngine.UIElements;

namespace Spaghet
{
    [NodeCustomEditor(typeof(AddNode))]
    public class AddNodeView : RealtimeNodeView
    {
        public override void Enable()
        {
            // Connecting or disconnecting an edge can change the node's port types, so the ports
            // are rebuilt on every structural change.
            nodeTarget.onAfterEdgeConnected += OnStructuralChange;
            nodeTarget.onAfterEdgeDisconnected += OnStructuralChange;
        }

        private void OnStructuralChange(SerializableEdge e) => ForceUpdatePorts();
    }
}
