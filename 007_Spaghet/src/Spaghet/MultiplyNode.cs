/*
 * Graph node that multiplies a variable number of inputs. Its input ports are regenerated from the
 * current edges, so one spare port always follows the highest connected one. Its output type is
 * the common type folded over all connected inputs. AST construction gathers only connected
 * sources, in port order, and the second pass links downstream consumers.
 */
using System;
using System.Collections.Generic;
using GraphProcessor;
using Spaghet.Compiler.AST;
using Unity.Mathematics;
using UnityEngine;

namespace Spaghet
{
    [Serializable, NodeMenuItem("Multiply")]
    public class MultiplyNode : RealtimeNode
    {
        [Input]
        public IEnumerable<RVal> inputs = null;

        [Output] public RVal output = 0;

        /// <summary>
        /// Number of input ports produced by the last port rebuild, serialized with the node.
        /// </summary>
        [SerializeField, HideInInspector] private int _portCount = 1;

        public override string name => "Multiply";

        protected override bool AllowsNullInputs => true;

        [CustomPortBehavior("inputs")]
        private IEnumerable<PortData> GetPortsForInputs(List<SerializableEdge> edges)
        {
            // Starting at -1 makes a node with no edges produce one port: -1 + 2 = 1. With edges
            // on ports 0 and 2, the maximum is 2 and four ports, In 0 to In 3, are made; the gap
            // at port 1 stays and one free port follows.
            var maxPortIndex = -1;
            var ports = inputPorts.ToArray();
            foreach (var edge in edges)
            {
                // IndexOf gives -1 for a port not in the current list, which never raises the
                // maximum.
                var index = Array.IndexOf(ports, edge.inputPort);
                maxPortIndex = math.max(maxPortIndex, index);
            }

            _portCount = maxPortIndex + 2;
            // Identifiers are the port indices as strings, and each port takes at most one edge.
            for (var i = 0; i < _portCount; i++)
                yield return new PortData
                {
                    displayName = "In " + i,
                    displayType = typeof(RVal),
                    identifier = "" + i,
                    acceptMultipleEdges = false
                };
        }

        [CustomPortBehavior("output")]
        private IEnumerable<PortData> GetPortsForOutputs(List<SerializableEdge> edges)
        {
            yield return new PortData
            {
                displayName = "Out",
                displayType = typeof(RVal),
                identifier = "0",
                acceptMultipleEdges = true
            };
        }

        [CustomPortInput("inputs", typeof(float), true, allowCast = true)]
        public void GetInputs(List<SerializableEdge> inputEdges)
        {
        }

        [CustomPortOutput("output", typeof(float), true)]
        private void PushOutputs(List<SerializableEdge> connectedEdges)
        {
            // Every connected edge receives 0 in its pass-through buffer.
            PushVal(connectedEdges, 0);
        }

        protected override void Process()
        {
        }

        /// <summary>
        /// AllowsNullInputs is true, so empty ports, including the spare one, are skipped instead
        /// of forcing Unknown.
        /// </summary>
        protected override SpaghetType CalcOutputType() => GetCommonKindFromInputs();

        protected override AstNode<RealtimeNode> CreateAstNode()
        {
            var astNode = new Multiply<RealtimeNode>();
            astNode.GraphNode = this;
            foreach (var inputPort in inputPorts)
            {
                var src = GetSrcFromInputPort(inputPort);
                // Unconnected ports are dropped, so positions in Ins need not match port indices.
                if (src != null) astNode.Ins.Add(src);
            }

            return astNode;
        }

        protected override void SetAstNodeOutputs()
        {
            var astNode = GetAstNode<Multiply<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
