/*
 * Graph node with no inputs that supplies a constant int. Its output type is always Int, and its
 * AST node carries the stored literal and, after the second pass, the nodes fed from its output.
 */
using System;
using GraphProcessor;
using Spaghet.Compiler.AST;

namespace Spaghet
{
    [Serializable, NodeMenuItem("Int")]
    public class IntNode : RealtimeNode
    {
        [Output("Out", allowMultiple: true)] public RVal Output = 0;

        public int literal;
        public override string name => "Int";


        protected override bool AllowsNullInputs => false;

        protected override SpaghetType CalcOutputType() => SpaghetType.Int;

        protected override AstNode<RealtimeNode> CreateAstNode()
        {
            var astNode = new Int<RealtimeNode>();
            astNode.GraphNode = this;
            // The literal is copied at construction, so edits need a new construction pass to take
            // effect.
            astNode.Value = literal;
            return astNode;
        }

        protected override void SetAstNodeOutputs()
        {
            var astNode = GetAstNode<Int<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
