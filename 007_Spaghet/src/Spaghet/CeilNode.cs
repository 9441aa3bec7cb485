/*
 * Graph node that rounds a single input up. Type checking requires a connected input: the output
 * type is the input node's last output type passed through ToIntType. A missing input, or a type
 * that ToIntType maps to Unknown, marks port 0 as an error. CreateAstNode then builds the Ceil AST
 * node, and SetAstNodeOutputs connects it to its consumers.
 */
using System;
using Spaghet.Compiler;
using Spaghet.Compiler.AST;
using GraphProcessor;
using UnityEngine;
using UnityEngine.Serialization;

namespace Spaghet {
    [Serializable, NodeMenuItem("Ceil")]
    public class CeilNode : RealtimeNode {
        [Input("In")]
        public  RVal Input;
        [Output("Out")]
        public  RVal Output = (RVal)0;

        public override string name => "Ceil";
        
        /// <summary>
        /// Null inputs are refused, unlike Add and Float3, because ceiling needs a value to round.
        /// </summary>
        protected override bool AllowsNullInputs => false;

        protected override SpaghetType CalcOutputType() {
            var floatNode = GetNodeFromInputPort(0);
            if (floatNode is null) {
                _inputsWithErrors.Add(0);
                return SpaghetType.Unknown;
            }
            
            // Reads the upstream node's LastOutputType, so that node must be type-checked before
            // this one.
            var retType = floatNode.LastOutputType.ToIntType();
            if (retType == SpaghetType.Unknown) {
                _inputsWithErrors.Add(0);
            }

            return retType;
        }

        protected override AstNode<RealtimeNode> CreateAstNode() {
            var ret = new Compiler.AST.Ceil<RealtimeNode>();
            ret.GraphNode = this;
            ret.Input = GetSrcFromInputPort(0);
            return ret;
        }

        protected override void SetAstNodeOutputs() {
            var astNode  = GetAstNode<Compiler.AST.Ceil<RealtimeNode>>();
            astNode.Output = GetOutputAstNodes(0);
        }
    }
}
