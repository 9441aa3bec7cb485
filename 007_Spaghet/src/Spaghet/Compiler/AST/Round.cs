/*
 * Rounds a scalar or three-component value. The reported type is the input type passed through
 * ToFloatType, and GenIR switches on that type. The input is generated uncast and is cast only in
 * the Int and Int3 branches before a RoundFloat or RoundFloat3 node is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Spaghet.Compiler.IntermediateRepresentation;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;

    [Serializable]
    public class Round<T> : AstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes)
        {
            var inputType = Input == null ? SpaghetType.Unknown : Input.Item1.GetOutputType(visitedNodes ?? new Visited<T>());
            return inputType.ToFloatType();
        }

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            // Consumers of the rounded result, not Output, set the reference count.
            int refCount = RoundedValue.Count;
            SpaghetType type = GetOutputType();
            // Left uncast so the Float and Float3 branches use the generated reference as it is.
            var input = Input.GenIR(visitedNodes); // don't cast here

            switch (type)
            {
                // Int is widened to Float and Int3 to Float3, so the same RoundFloat and
                // RoundFloat3 nodes serve both integer and float sources.
                case SpaghetType.Int:
                    return new RoundFloat { ASTNode = this, Input = input.Cast(SpaghetType.Float), RefCount = refCount };

                case SpaghetType.Int3:
                    return new RoundFloat3 { ASTNode = this, Input = input.Cast(SpaghetType.Float3), RefCount = refCount };

                case SpaghetType.Float:
                    return new RoundFloat { ASTNode = this, Input = input, RefCount = refCount };

                case SpaghetType.Float3:
                    return new RoundFloat3 { ASTNode = this, Input = input, RefCount = refCount };

                default:
                    throw new Exception("Bug: Add.GenIR Type issue");
            }
        }

        public Tuple<AstNode<T>, int> Input;
        public List<AstNode<T>> RoundedValue;
    }
}
