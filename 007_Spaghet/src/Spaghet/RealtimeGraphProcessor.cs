/*
 * Compiles a RealtimeGraph into a CompileResults. UpdateComputeOrder must run first to fill the
 * process list in compute order; Run only calls Compile. Compile type-checks each node in that
 * order, gathers error flags and requires exactly one OutputNode. Only if no errors were found
 * does it build AST nodes in two full passes and pass the output node's IR to the compiler; any
 * failure returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GraphProcessor;
using Spaghet.Compiler;
using Spaghet.Compiler.AST;

namespace Spaghet {
    public class RealtimeGraphProcessor : BaseGraphProcessor {
        private readonly List<RealtimeNode> _processList = new List<RealtimeNode>(50);

        public RealtimeGraphProcessor(RealtimeGraph graph) : base(graph) { }

        public override void UpdateComputeOrder() {
            var nodes = graph.nodes;
            // Sorts graph.nodes in place, so nodes with computeOrder -1 come first.
            nodes.Sort((a, b) => a.computeOrder.CompareTo(b.computeOrder));
            _processList.Clear();

            var size = nodes.Count;
            for (var i = 0; i < size; i++) {
                // The cast throws if the graph holds a node that is not a RealtimeNode.
                _processList.Add((RealtimeNode) nodes[i]);
            }
        }

        public override void Run() {
            Compile();
        }

        public CompileResults Compile()
        {
            var count = _processList.Count;

            var success = true;
            var anyHasErrors = false;
            {
                for (var i = 0; i < count; i++)
                {
                    var node = _processList[i];
                    // Order matters: each node reads its inputs' LastOutputType, which was set
                    // earlier in this loop.
                    node.UpdateAndFetchOutputType();
                    anyHasErrors |= node.AnnounceErrors(success);
                    // After the first node with computeOrder -1, every later node gets false in
                    // its AnnounceErrors call.
                    if (node.computeOrder == -1)
                    {
                        success = false;
                    }
                }

                var listOfOutput = _processList.FindAll( x => x is OutputNode );
                if (listOfOutput.Count == 0)
                {
                    anyHasErrors = true;
                    if (_processList.Count > 0)
                    {
                        // With no output node to hold the warning, it is attached to the first
                        // node in the list.
                        _processList[0].AddMessage($"No output node found", GraphProcessor.NodeMessageType.Warning);
                    }
                }
                else if (listOfOutput.Count > 1)
                {
                    anyHasErrors = true;
                    foreach (var o in listOfOutput)
                    {
                        o.AddMessage( $"Multiple output nodes found. This is not allowed", 
                                      GraphProcessor.NodeMessageType.Error );
                    }
                }
            }

            if (!anyHasErrors)
            {
                // Every node finishes its first pass before any node starts its second.
                for (var i = 0; i < count; i++)
                {
                    var node = _processList[i];
                    node.ConstructAstNodeFirstPass();
                }

                for (var i = 0; i < count; i++)
                {
                    var node = _processList[i];
                    node.ConstructAstNodeSecondPass();
                }

                var output = _processList
                            .Find( x => x is OutputNode )
                           as OutputNode;

                try {
                    // Exceptions from IR generation or compilation are logged and shown on the
                    // output node; the method then returns null below.
                    return output == null ? null : Compiler.Compiler.CompileTree(output.LastAstNode.GenIR());
                } catch (Exception e) {
                    UnityEngine.Debug.LogError(e.Message + "\nvvv" + e.StackTrace + "\n^^^\n\n");
                    output?.AddMessage($"{e.Message}", GraphProcessor.NodeMessageType.Error);
                }
            }

            // Reached when errors were found or compilation threw.
            return null;
        }
    }
}
