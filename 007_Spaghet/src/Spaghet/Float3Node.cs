/*
 * Graph node that builds a three-component vector from optional X, Y and Z inputs plus a literal
 * float3. Any connected input must output Float or Int; the first one that doesn't is marked as an
 * error and makes the type Unknown, and otherwise the type is Float3. The AST node receives both
 * the literal components and the input sources.
 */
using System;
using Spaghet.Compiler;
using Unity.Mathematics;
using Spaghet.Compiler.AST;
using GraphProcessor;

namespace Spaghet {
    [Serializable, NodeMenuItem("Float3")]
    public class Float3Node : RealtimeNode {
        [Input("X")]
        public  RVal   InputX;
        [Input("Y")]
        public  RVal   InputY;
        [Input("Z")]
        public  RVal   InputZ;
        [Output("Out")]
        public  RVal   Output = (RVal)0;
        
        /// <summary>
        /// Copied into the AST node for all three components, whether or not the matching port is
        /// connected.
        /// </summary>
        public float3 literal;

        public override string name => "Float3";
        protected override bool AllowsNullInputs => true;

        protected override SpaghetType CalcOutputType() {
            var xNode = GetNodeFromInputPort(0);
            // An unconnected port passes the check. The method returns at the first bad port, so
            // when X and Z are both wrong only port 0 is marked.
            if (xNode is not null && (xNode.LastOutputType != SpaghetType.Float && xNode.LastOutputType != SpaghetType.Int)) {
                _inputsWithErrors.Add(0);
                return SpaghetType.Unknown;
            }
            
            var yNode = GetNodeFromInputPort(1);
            if (yNode is not null && (yNode.LastOutputType != SpaghetType.Float && yNode.LastOutputType != SpaghetType.Int)) {
                _inputsWithErrors.Add(1);
                return SpaghetType.Unknown;
            }
            
            var zNode = GetNodeFromInputPort(2);
            if (zNode is not null && (zNode.LastOutputType != SpaghetType.Float && zNode.LastOutputType != SpaghetType.Int)) {
                _inputsWithErrors.Add(2);
                return SpaghetType.Unknown;
            }
            
            return SpaghetType.Float3;
        }

        protected override AstNode<RealtimeNode> CreateAstNode() {
            var ret = new Compiler.AST.Float3<RealtimeNode>();
            ret.GraphNode = this;
            ret.X = literal.x;
            ret.Y = literal.y;
            ret.Z = literal.z;
            // Unconnected ports give null sources here, next to the literal value for that
            // component.
            ret.InX = GetSrcFromInputPort(0);
            ret.InY = GetSrcFromInputPort(1);
            ret.InZ = GetSrcFromInputPort(2);
            return ret;
        }

        protected override void SetAstNodeOutputs() {
            var astNode  = GetAstNode<Compiler.AST.Float3<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
