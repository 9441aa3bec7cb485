/*
 * Shared base for state graph nodes that reports start-node validation problems as node messages.
 */
using GraphProcessor;
using UnityEngine;

namespace BrDataFormat
{
	public abstract class StateMachineNode : BaseNode
	{
		public void AnnounceErrors(bool isDupStartNode, bool noStartNodes, bool invalidStartNode)
		{
			// Clearing first stops repeated validation from stacking old messages; only a
			// duplicate start node is reported as an error.
			ClearMessages();
			if(isDupStartNode)		AddMessage("Duplicate start nodes found. There can only be one.", NodeMessageType.Error);
			if(noStartNodes)		AddMessage("No start nodes found. There must be one.", NodeMessageType.Warning);
			if(invalidStartNode)	AddMessage("Start node must be connected to a state node.", NodeMessageType.Warning);
		}
	}
}
