/*
 * Computes the length of a value. An Int input is cast to Float, and a Float input is returned as
 * its own IR node. Int3 and Float3 inputs get LengthInt3 or LengthFloat3 nodes, and any other
 * input type throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Spaghet.Compiler.IntermediateRepresentation;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;

    [Serializable]
    public class Length<T> : AstNode<T>
    {
        /// <summary>
        /// The reported type is the input's type passed through ToFloatType.
        /// </summary>
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => 
            (Input?.Item1.GetOutputType(visitedNodes)).ToFloatType();

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            int refCount = Output.Count;
            var input = Input?.GenIR(visitedNodes);

            // The switch is on the input node's type, not on this node's own output type.
            switch (Input.Item1.GetOutputType())
            {
                // On the two scalar paths no new IR node is built, so refCount is not applied.
                case SpaghetType.Int:
                    return input.Cast(SpaghetType.Float).Item1;

                case SpaghetType.Float:
                    return input.Item1;

                case SpaghetType.Int3:
                    return new LengthInt3 { ASTNode = this, Input = input, RefCount = refCount };

                case SpaghetType.Float3:
                    return new LengthFloat3 { ASTNode = this, Input = input, RefCount = refCount };

                default:
                    throw new Exception("Bug: Add.GenIR Type issue");
            }
        }

        public Tuple<AstNode<T>, int> Input;
        
        public List<AstNode<T>> Output;
    }
}
