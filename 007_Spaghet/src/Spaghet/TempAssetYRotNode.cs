/*
 * Source node with no inputs whose output type is always Float. Its AST node is created with only
 * a back-reference to this graph node, and the second pass adds the connected consumers.
 */
using System;
using Bounce.Singletons;
using Bounce.Unmanaged;
using GraphProcessor;
using Spaghet.Compiler.AST;

namespace Spaghet
{
    [Serializable, NodeMenuItem("TempAssetYRotNode")]
    public class TempAssetYRotNode : RealtimeNode
    {
        [Output("Out", allowMultiple: true)] public RVal Output = 0;

        public override string name => "TempAssetYRotNode";


        protected override bool AllowsNullInputs => false;

        protected override SpaghetType CalcOutputType() => SpaghetType.Float;

        protected override AstNode<RealtimeNode> CreateAstNode() =>
            new TempAssetYRot<RealtimeNode> {GraphNode = this};

        protected override void SetAstNodeOutputs()
        {
            var astNode = GetAstNode<TempAssetYRot<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
