/*
 * Graph node that wraps one required input into a range. The input must be Float or Int, and the
 * output is always Float. The AST node takes the input source and the Min and Max bounds, then
 * gets its consumers in the second pass.
 */
using System;
using Bounce.Singletons;
using Bounce.Unmanaged;
using GraphProcessor;
using Spaghet.Compiler.AST;
using UnityEngine;

namespace Spaghet
{
    [Serializable, NodeMenuItem("Wrap")]
    public class WrapNode : RealtimeNode
    {
        [Input("In")] public RVal InputX;
        [Output("Out", allowMultiple: true)] public RVal Output = 0;
        
        /// <summary>
        /// Bounds default to 0 and 1 and are copied into the AST node at construction, so edits
        /// need a rebuild to take effect.
        /// </summary>
        [SerializeField] public float Min = 0f;
        [SerializeField] public float Max = 1f;

        public override string name => "Wrap";

        protected override bool AllowsNullInputs => false;

        protected override SpaghetType CalcOutputType()
        {
            var inNode = GetNodeFromInputPort(0);
            // Int is accepted as well as Float, and the output type is Float either way.
            if (inNode == null || (inNode.LastOutputType != SpaghetType.Float &&
                                   inNode.LastOutputType != SpaghetType.Int))
            {
                _inputsWithErrors.Add(0);
                return SpaghetType.Unknown;
            }

            return SpaghetType.Float;
        }

        protected override AstNode<RealtimeNode> CreateAstNode()
        {
            return new Wrap<RealtimeNode>
            {
                GraphNode = this,
                Input = GetSrcFromInputPort(0),
                Min = Min,
                Max = Max,
            };
        }

        protected override void SetAstNodeOutputs()
        {
            var astNode = GetAstNode<Wrap<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
