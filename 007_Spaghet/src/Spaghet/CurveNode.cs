/*
 * Source node that holds an AnimationCurve and has no inputs; its output type is always Curve. The
 * Curve AST node it emits refers to the curve only by ResourceIndex, not by the curve object, so
 * that index must point to the right slot before compiling.
 */
namespace Spaghet {
    using System;
    using Compiler.AST;
    using GraphProcessor;
    using UnityEngine;

    [Serializable, NodeMenuItem("Curve")]
    public class CurveNode : RealtimeNode {
        [SerializeField]
        public AnimationCurve Curve;
        public int            ResourceIndex;
        [Output("Curve")]
        public RVal           Output = (RVal)0;

        public override string name => "Curve";
        protected override bool AllowsNullInputs => false;
        protected override SpaghetType CalcOutputType() { return SpaghetType.Curve; }

        protected override AstNode<RealtimeNode> CreateAstNode() {
            var ret = new Compiler.AST.Curve<RealtimeNode>();
            ret.GraphNode = this;
            // Only the index goes into the AST; the AnimationCurve itself is not passed.
            ret.ResourceIndex = ResourceIndex;
            return ret;
        }

        protected override void SetAstNodeOutputs() {
            var astNode  = GetAstNode<Compiler.AST.Curve<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
