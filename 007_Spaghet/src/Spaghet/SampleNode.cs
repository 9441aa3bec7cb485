/*
 * Graph node that samples a curve at a given time. It requires a Float or Int time input and a
 * Curve input, outputs Float, and passes both sources to its AST node.
 */
using System;
using GraphProcessor;
using Spaghet.Compiler.AST;

namespace Spaghet
{
    [Serializable, NodeMenuItem("Sample")]
    public class SampleNode : RealtimeNode
    {
        [Input("Time")]
        public RVal InputTime;
        [Input("Curve")]
        public RVal InputCurve;
        [Output("Out", allowMultiple: true)]
        public RVal Output = 0;

        public override string name => "Sample";

        protected override bool AllowsNullInputs => false;

        protected override SpaghetType CalcOutputType()
        {
            var timeNode = GetNodeFromInputPort(0);
            var curveNode = GetNodeFromInputPort(1);

            // Time is checked first and returns at once, so when both inputs are bad, only port 0
            // is reported.
            if (timeNode == null || (timeNode.LastOutputType != SpaghetType.Float &&
                                     timeNode.LastOutputType != SpaghetType.Int))
            {
                _inputsWithErrors.Add(0);
                return SpaghetType.Unknown;
            }

            // A missing curve is flagged the same way as a curve of the wrong type.
            if (curveNode == null || curveNode.LastOutputType != SpaghetType.Curve)
            {
                _inputsWithErrors.Add(1);
                return SpaghetType.Unknown;
            }

            return SpaghetType.Float;
        }

        protected override AstNode<RealtimeNode> CreateAstNode()
        {
            var astNode = new Sample<RealtimeNode>();
            astNode.GraphNode = this;
            astNode.InputTime = GetSrcFromInputPort(0);
            astNode.InputCurve = GetSrcFromInputPort(1);
            return astNode;
        }

        protected override void SetAstNodeOutputs()
        {
            var astNode = GetAstNode<Sample<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
