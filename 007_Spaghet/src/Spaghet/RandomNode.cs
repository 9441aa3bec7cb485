/*
 * Graph node producing a random value set by update mode, value type, range and clustering. A
 * connected seed input must be Float or Int. The output type is taken straight from ValueType, and
 * every setting is copied into the AST node when it is built.
 */
using System;
using Bounce.Singletons;
using Bounce.Unmanaged;
using GraphProcessor;
using Spaghet.Compiler.AST;
using UnityEngine;

namespace Spaghet
{
    [Serializable, NodeMenuItem("Random")]
    public class RandomNode : RealtimeNode
    {
        [Input("In")] public RVal Input = 0;
        [Output("Out", allowMultiple: true)] public RVal Output = 0;
        [SerializeField] public RandomUpdateMode UpdateMode = RandomUpdateMode.AssetLocal;
        [SerializeField] public RandomValueType ValueType = RandomValueType.Float;
        /// <summary>
        /// Range bounds default to -1 and 1 and are passed to the AST node unchanged.
        /// </summary>
        [SerializeField] public double Min = -1f;
        [SerializeField] public double Max = 1f;
        [SerializeField] public ValueClustering ValueClustering = ValueClustering.None;
        
        public override string name => "Random";

        protected override bool AllowsNullInputs => false;

        protected override SpaghetType CalcOutputType()
        {
            var signalNode = GetNodeFromInputPort(0);
            // An unconnected seed passes this check; only a connected input of another type is
            // flagged.
            if (signalNode != null &&
                (signalNode.LastOutputType != SpaghetType.Float && signalNode.LastOutputType != SpaghetType.Int))
            {
                _inputsWithErrors.Add(0);
                return SpaghetType.Unknown;
            }

            // A direct enum cast, so each RandomValueType member must share its underlying value
            // with the SpaghetType member it matches.
            return (SpaghetType) ValueType;
        }

        protected override AstNode<RealtimeNode> CreateAstNode()
        {
            var astNode = new Random<RealtimeNode>();

            astNode.GraphNode = this;
            astNode.InputSeed = GetSrcFromInputPort(0);
            astNode.UpdateMode = UpdateMode;
            astNode.ValueType = ValueType;
            astNode.Min = Min;
            astNode.Max = Max;
            astNode.ValueClustering = ValueClustering;

            return astNode;
        }

        protected override void SetAstNodeOutputs()
        {
            var astNode = GetAstNode<Random<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
