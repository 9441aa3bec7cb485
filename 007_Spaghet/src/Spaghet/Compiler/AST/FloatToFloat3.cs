/*
 * Wraps one upstream value in a FloatToFloat3 IR node and reports Float3 as its type, with one
 * reference per node in Output.
 */
using System;
using System.Collections.Generic;

using Spaghet.Compiler.IntermediateRepresentation;

namespace Spaghet.Compiler.AST
{
    [Serializable]
    public class FloatToFloat3<T> : AstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Float3;

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            int refCount = Output.Count;
            // An unconnected Input is handed on as null rather than rejected here.
            var input = Input?.GenIR(visitedNodes);
            return new FloatToFloat3 { ASTNode = this, Input = input, RefCount = refCount };
        }

        public Tuple<AstNode<T>, int> Input;
        public List<AstNode<T>> Output;
    }
}
