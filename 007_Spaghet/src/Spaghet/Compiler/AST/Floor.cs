/*
 * Floors a scalar or three-component value. The reported type is the input type passed through
 * ToIntType. IR generation instead picks by the generated input's IR type: Int and Int3 pass
 * through unchanged, Float gets FloorFloat, Float3 gets FloorFloat3, and any other type throws.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;

using Spaghet.Compiler.IntermediateRepresentation;
using Bounce.ManagedCollections;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;
    
    [Serializable]
    public class Floor<T> : AstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes)
        {
            // An unconnected Input reports Unknown, and a null visited set is replaced by a fresh
            // one for this query.
            var inputType = Input == null ? SpaghetType.Unknown : Input.Item1.GetOutputType(visitedNodes ?? new Visited<T>());
            return inputType.ToIntType();
        }

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            int refCount = Output.Count;
            // Input is used without a null check, so GenIR requires a connected input.
            var input = Input.GenIR(visitedNodes);
            // The switch reads the type of the IR actually generated, not the type
            // GetOutputTypeImpl reports for this node.
            switch (input.Item1.Type)
            {
                // no need to floor an integer, it's already an int and would just evaluate to the exact same number
                case SpaghetType.Int:
                case SpaghetType.Int3:
                    return new PassthroughValue { ASTNode = this, Input = input, RefCount = refCount };

                case SpaghetType.Float:
                    return new FloorFloat { ASTNode = this, Input = input, RefCount = refCount };

                case SpaghetType.Float3:
                    return new FloorFloat3 { ASTNode = this, Input = input, RefCount = refCount };
                default:
                    throw new Exception("Bug: Add.GenIR Type issue");
            }
        }


        public Tuple<AstNode<T>, int> Input;

        public List<AstNode<T>> Output;
    }
}
