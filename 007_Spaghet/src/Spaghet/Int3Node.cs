/*
 * Graph node that builds an int3 from three optional ports, X, Y and Z, plus a stored literal.
 * Type checking accepts a port that is unconnected or fed an Int. The AST node receives both the
 * literal components and the port sources. A source is null wherever GetSrcFromInputPort finds no
 * usable edge.
 */
using System;
using Bounce;
using GraphProcessor;
using Spaghet.Compiler.AST;
using Unity.Mathematics;

namespace Spaghet
{
    [Serializable, NodeMenuItem("Int3")]
    public class Int3Node : RealtimeNode
    {
        [Input("X")] public RVal InputX;
        [Input("Y")] public RVal InputY;
        [Input("Z")] public RVal InputZ;
        [Output("Out", allowMultiple: true)] public RVal Output = 0;

        /// <summary>
        /// Per-component constants handed to the AST node alongside the port sources.
        /// </summary>
        public int3 literal;
        public override string name => "Int3";
        

        /// <summary>
        /// True, so unconnected X, Y or Z ports raise no missing-input warning in AnnounceErrors.
        /// </summary>
        protected override bool AllowsNullInputs => true;

        protected override SpaghetType CalcOutputType()
        {
            // Ports are checked in order and the first non-Int one returns at once. So if X and Z
            // are both wrong, only port 0 is flagged.
            var node = GetNodeFromInputPort(0);
            if (node != null && node.LastOutputType != SpaghetType.Int)
            {
                _inputsWithErrors.Add(0);
                return SpaghetType.Unknown;
            }

            node = GetNodeFromInputPort(1);
            if (node != null && node.LastOutputType != SpaghetType.Int)
            {
                _inputsWithErrors.Add(1);
                return SpaghetType.Unknown;
            }

            node = GetNodeFromInputPort(2);
            if (node != null && node.LastOutputType != SpaghetType.Int)
            {
                _inputsWithErrors.Add(2);
                return SpaghetType.Unknown;
            }

            return SpaghetType.Int3;
        }

        protected override AstNode<RealtimeNode> CreateAstNode()
        {
            var astNode = new Int3<RealtimeNode>();
            astNode.GraphNode = this;
            astNode.X = literal.x;
            astNode.Y = literal.y;
            astNode.Z = literal.z;
            
            astNode.InX = GetSrcFromInputPort(0);
            astNode.InY = GetSrcFromInputPort(1);
            astNode.InZ = GetSrcFromInputPort(2);
            return astNode;
        }

        protected override void SetAstNodeOutputs()
        {
            var astNode = GetAstNode<Int3<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
