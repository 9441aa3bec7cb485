/*
 * Graph node that floors one required input. Its output type is the input's last computed type
 * mapped through ToIntType. The AST node records the upstream source on the first pass and its
 * downstream consumers on the second.
 */
using System;
using GraphProcessor;
using Spaghet.Compiler;
using Spaghet.Compiler.AST;

namespace Spaghet
{
    [Serializable, NodeMenuItem("Floor")]
    public class FloorNode : RealtimeNode
    {
        [Input("In")]
        public RVal Input;
        [Output("Out", allowMultiple: true)] public RVal Output = 0;

        public override string name => "Floor";

        protected override bool AllowsNullInputs => false;

        protected override SpaghetType CalcOutputType()
        {
            var inputNode = GetNodeFromInputPort(0);
            // With nothing connected, port 0 is flagged so that AnnounceErrors can name it, and
            // the type becomes Unknown.
            if (inputNode == null)
            {
                _inputsWithErrors.Add(0);
                return SpaghetType.Unknown;
            }

            var type = inputNode.LastOutputType.ToIntType();
            // An input type with no integer counterpart maps to Unknown and marks port 0 as the
            // cause.
            if (type == SpaghetType.Unknown) _inputsWithErrors.Add(0);
            return type;
        }

        protected override AstNode<RealtimeNode> CreateAstNode()
        {
            var astNode = new Floor<RealtimeNode>();
            astNode.GraphNode = this;
            astNode.Input = GetSrcFromInputPort(0);
            return astNode;
        }

        protected override void SetAstNodeOutputs()
        {
            var astNode = GetAstNode<Floor<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
