/*
 * Source node with no inputs whose output type is always Float. Its AST node holds only a
 * back-reference to this graph node and, after the second pass, the nodes connected to its output.
 */
using System;
using Bounce;
using Bounce.Unmanaged;
using GraphProcessor;
using Spaghet.Compiler.AST;

namespace Spaghet
{
    [Serializable, NodeMenuItem("Local Time")]
    public class LocalTimeNode : RealtimeNode
    {
        public override string name => "Local Time";
        [Output("Out")] public RVal Output = 0;

        protected override bool AllowsNullInputs => false;

        protected override SpaghetType CalcOutputType() => SpaghetType.Float;

        protected override AstNode<RealtimeNode> CreateAstNode()
        {
            var astNode = new LocalTime<RealtimeNode>();
            astNode.GraphNode = this;
            return astNode;
        }

        protected override void SetAstNodeOutputs()
        {
            var astNode = GetAstNode<LocalTime<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
