/*
 * Validates and compiles a state-machine graph. Compile first checks that there is exactly one
 * start node and that it leads by one edge into a StateNode, and it posts the result on every node
 * through AnnounceErrors. When nothing failed, each StateNode is added to a StateMachineBuilder
 * along with the states its output ports lead to, its Menu and an optional start action looked up
 * by GUID. Build then runs from the state the start node points at. Any failure gives back three
 * nulls. Run and UpdateComputeOrder both call Compile and discard its result.
 */
using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;
using GraphProcessor;
using Spaghet.Compiler;
using Spaghet.Runtime;
using UnityEngine;
using BrDataFormat;

namespace Spaghet
{
    using static IReadOnlyListExtensions;
    using static ManagedCollectionExtensions;
    
    public class StateMachineGraphProcessor : BaseGraphProcessor
    {
        public StateMachineGraphProcessor(StateMachineGraph graph) : base(graph)
        {
        }

        /// <summary>
        /// Reordering the graph triggers a full compile, so node messages are refreshed whenever
        /// the compute order is recomputed.
        /// </summary>
        public override void UpdateComputeOrder()
        {
            Run();
        }

        public override void Run()
        {
            Compile();
        }

        public ( CompileResults CompiledData, Menu[] Menus, StateNode[] States )
            Compile(Dictionary<string, StartStateActions> startStateActions = null)
        {
            var nodes     = graph.nodes;
            var nodeCount = nodes.Count;

            // A count of 0 and a count above 1 are handled as separate errors below, and both
            // block compilation.
            var startNodeCount = nodes.FindCount(x => x is StartNode);

            var haveDupStartNodes = startNodeCount > 1;
            var noStartNodes      = startNodeCount == 0;

            var haveErrors = haveDupStartNodes || noStartNodes;

            // Every node is visited, including nodes with no errors, so each one clears its stale
            // messages. The cast throws if the graph holds a node that is not a StateMachineNode.
            for (var i = 0; i < nodeCount; i++)
            {
                var node = ( StateMachineNode )nodes[ i ];

                var isDupStartNode = haveDupStartNodes && node is StartNode;

                // With no start node, only the node at index 0 is flagged, so the warning shows
                // once rather than on every node.
                var isFirstNode = noStartNodes && i == 0;

                var startNode = node as StartNode;

                // Nodes other than start nodes pass this check by default. A start node passes
                // only with exactly one output port carrying exactly one edge whose input node is
                // a StateNode. An unconnected start node has zero edges, so it fails and sets
                // haveErrors.
                var haveStateNodeAfterStart =
                    startNode != null
                        ? startNode.outputPorts.Count == 1 &&
                          startNode.outputPorts[ 0 ].GetEdges().Count == 1 &&
                          startNode.outputPorts[ 0 ].GetEdges()[ 0 ].inputNode is StateNode
                        : true;

                if (!haveStateNodeAfterStart)
                {
                    haveErrors = true;
                }

                node.AnnounceErrors(isDupStartNode, isFirstNode, !haveStateNodeAfterStart);
            }

            if (!haveErrors)
            {
                var machine = new StateMachineBuilder<StateNode>();

                StateNode startStateNode = null;

                for (var i = 0; i < nodeCount; i++)
                {
                    if (nodes[ i ] is StateNode stateNode)
                    {
                        // Gives one entry per output port, in port order. A port with no edge maps
                        // to null, and only the first edge of a port is read.
                        var connectedStates = stateNode.outputPorts.MapArray(x =>
                        {
                            var edges = x.GetEdges();
                            return ( StateNode )( edges.Count > 0 ? edges[ 0 ].inputNode : null );
                        } );

                        // Optional start state callbacks.
                        StartStateActions action = null;
                        // The action stays null when no dictionary was passed or the node's GUID
                        // has no entry.
                        startStateActions?.TryGetValue(stateNode.GUID, out action);
                        machine.AddNode(stateNode, connectedStates, stateNode.Menu, action);
                    }
                    else if (nodes[ i ] is StartNode startNode)
                    {
                        // Validation already required exactly one start node with one port and one
                        // edge, so these indexes exist at this point.
                        startStateNode = startNode.outputPorts[ 0 ].GetEdges()[ 0 ].inputNode as StateNode;
                    }
                }

                try
                {
                    // Only a Success status returns data. Any other status falls through to the
                    // null result below.
                    var (status, compiledData, menus, states) = machine.Build(startStateNode);

                    if (status == StateMachineBuilder.Status.Success)
                    {
                        return ( compiledData, menus, states );
                    }
                }
                catch (Exception e)
                {
                    // The exception is logged with its stack trace between markers and also
                    // attached to the start state node, so it is visible in the graph.
                    Debug.LogError(e.Message + "\nvvv" + e.StackTrace + "\n^^^\n\n");
                    startStateNode.AddMessage(e.Message, NodeMessageType.Error);
                }
            }

            // Three nulls mean validation errors, a non-success build, or an exception.
            return ( null, null, null );
        }
    }
}
