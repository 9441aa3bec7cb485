/*
 * Gives MultiplyNode a node view that rebuilds its ports whenever one of its edges is connected or
 * disconnected.
 */
using GraphProcessor;
using UnityEngine.UIElements;

namespace Spaghet
{
    [NodeCustomEditor(typeof(MultiplyNode))]
    public class MultiplyNodeView : RealtimeNodeView
    {
        public override void Enable()
        {
            this.FollowEdgeChanges(OnStructuralChange);
        }

        private void OnStructuralChange(SerializableEdge e) => ForceUpdatePorts();
    }
}
