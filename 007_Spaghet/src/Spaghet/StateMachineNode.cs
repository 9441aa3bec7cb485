/*
 * Base for all state-machine graph nodes. AnnounceErrors wipes a node's old messages and posts the
 * duplicate-start error and the missing or unconnected start warnings that the processor computed
 * for it.
 */
using GraphProcessor;

namespace Spaghet
{
    public abstract class StateMachineNode : BaseNode
    {
        public void AnnounceErrors(bool isDupStartNode, bool noStartNodes, bool invalidStartNode)
        {
            // Clearing first lets a fixed problem's message disappear on the next compile.
            ClearMessages();

            if (isDupStartNode)
            {
                AddMessage("Duplicate start nodes found. There can only be one.", NodeMessageType.Error);
            }

            if (noStartNodes)
            {
                AddMessage("No start nodes found. There must be one.", NodeMessageType.Warning);
            }

            if (invalidStartNode)
            {
                AddMessage("Start node must be connected to a state node.", NodeMessageType.Warning);
            }
        }
    }
}
