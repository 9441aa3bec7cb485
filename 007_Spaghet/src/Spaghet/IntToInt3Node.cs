/*
 * Graph node that turns one required Int input into an Int3. A missing or non-Int input marks port
 * 0 and yields Unknown; otherwise the type is Int3. The AST node links the upstream source and
 * later the downstream consumers.
 */
using System;
using GraphProcessor;
using Spaghet.Compiler.AST;

namespace Spaghet
{
    [Serializable, NodeMenuItem("IntToInt3")]
    public class IntToInt3Node : RealtimeNode
    {
        [Input("In")]
        public RVal Input;
        [Output("Out", allowMultiple: true)] public RVal Output = 0;

        public override string name => "Int to Int3";


        protected override bool AllowsNullInputs => false;

        protected override SpaghetType CalcOutputType()
        {
            var inputNode = GetNodeFromInputPort(0);
            // Only an exact Int passes; a Float input is rejected here rather than cast.
            if (inputNode == null || inputNode.LastOutputType != SpaghetType.Int)
            {
                _inputsWithErrors.Add(0);
                return SpaghetType.Unknown;
            }

            return SpaghetType.Int3;
        }

        protected override AstNode<RealtimeNode> CreateAstNode()
        {
            var astNode = new IntToInt3<RealtimeNode>();
            astNode.GraphNode = this;
            astNode.Input = GetSrcFromInputPort(0);
            return astNode;
        }

        protected override void SetAstNodeOutputs()
        {
            var astNode = GetAstNode<IntToInt3<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
