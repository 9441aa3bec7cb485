/*
 * Graph node with no inputs that supplies a constant float. Its output type is always Float, and
 * its AST node carries the stored literal and, after the second pass, the nodes fed from its
 * single output.
 */
using System;
using GraphProcessor;
using Spaghet.Compiler.AST;

namespace Spaghet
{
    [Serializable, NodeMenuItem("Float")]
    public class FloatNode : RealtimeNode
    {
        [Output("Out", allowMultiple: true)] public RVal Output = 0;
        public override string name => "Float";

        public float literal;

        protected override bool AllowsNullInputs => false;

        protected override SpaghetType CalcOutputType() => SpaghetType.Float;

        protected override AstNode<RealtimeNode> CreateAstNode()
        {
            var astNode = new Float<RealtimeNode>();
            astNode.GraphNode = this;
            // The literal is copied when the AST node is built, so later edits only take effect on
            // the next construction pass.
            astNode.Value = literal;
            return astNode;
        }

        protected override void SetAstNodeOutputs()
        {
            var astNode = GetAstNode<Float<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
