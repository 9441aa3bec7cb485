/*
 * Graph node that sums a variable number of real-valued inputs. The editor port callback keeps one
 * free input port after the highest connected one, so the list grows as edges are added. At
 * compile time CreateAstNode gathers every connected input into an Add AST node, and
 * SetAstNodeOutputs links that node to its downstream consumers. The output type is the common
 * kind of the inputs.
 */
namespace Spaghet {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Compiler.AST;
    using GraphProcessor;
    using Unity.Mathematics;

    [Serializable, NodeMenuItem("Add")]
    public class AddNode : RealtimeNode {
        [Input]
        public  IEnumerable<RVal>   inputs  = null;
        [Output()]
        public  RVal              output  = (RVal)0;

        [UnityEngine.SerializeField, UnityEngine.HideInInspector]
        private int                 _portCount = 1;

        [CustomPortBehavior("inputs")]
        IEnumerable<PortData> GetPortsForInputs(List<SerializableEdge> edges) {
            // Starting at -1 makes a node with no edges get exactly one port, since -1 + 2 = 1.
            var    maxPortIndex    = -1;
            var    ports           = inputPorts.ToArray();

            foreach (var edge in edges) {
                // An edge whose port is not in the current list gives -1 and leaves the maximum
                // unchanged.
                var index = Array.IndexOf(ports, edge.inputPort);
                maxPortIndex = math.max(maxPortIndex, index);
            }

            // Example: edges on ports 0 and 2 give a maximum of 2, so 4 ports, In 0 to In 3,
            // leaving In 3 free.
            _portCount = maxPortIndex + 2;

            for (var i = 0; i < _portCount; ++i) {
                // Each identifier is the port's index as a string, which ties a saved edge to its
                // position.
                yield return new PortData {
                                            displayName         = "In " + i,
                                            displayType         = typeof(RVal),
                                            identifier          = "" + i,
                                            acceptMultipleEdges = false
                                          };
            }
        }

        [CustomPortBehavior("output")]
        IEnumerable<PortData> GetPortsForOutputs(List<SerializableEdge> edges) {
            yield return new PortData {
                                        displayName         = "Out",
                                        displayType         = typeof(RVal),
                                        identifier          = "0",
                                        acceptMultipleEdges = true
                                      };
        }

        [CustomPortInput(nameof(inputs), typeof(float), true, allowCast = true)]
        public void GetInputs(List<SerializableEdge> inputEdges) { }

        [CustomPortOutput(nameof(output), typeof(float))]
        void PushOutputs(List<SerializableEdge> connectedEdges) { PushVal(connectedEdges, 0); }

        public override string name => "Add";

        /// <summary>
        /// Inputs may stay unconnected, as the last port is always empty.
        /// </summary>
        protected override bool AllowsNullInputs => true;

        /// <summary>
        /// No runtime work is done here; the sum is produced by the compiled AST.
        /// </summary>
        protected override void Process() { }

        protected override SpaghetType CalcOutputType() { return GetCommonKindFromInputs(); }

        protected override AstNode<RealtimeNode> CreateAstNode() {
            var ret = new Compiler.AST.Add<RealtimeNode>();
            ret.GraphNode = this;

            // Unconnected ports give no source and are skipped, so Ins holds only connected
            // inputs, in port order.
            foreach (var portData in inputPorts) {
                var src = GetSrcFromInputPort(portData);
                if (src is not null) {
                    ret.Ins.Add(src);
                }
            }

            return ret;
        }

        protected override void SetAstNodeOutputs() {
            var astNode  = GetAstNode<Compiler.AST.Add<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
