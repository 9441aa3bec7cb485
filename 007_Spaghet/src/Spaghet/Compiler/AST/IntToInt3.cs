/*
 * Wraps one upstream value in an IntToInt3 IR node and reports Int3 as its type. The reference
 * count is the number of nodes in Output.
 */
using System;
using System.Collections.Generic;

using float2 = Unity.Mathematics.float2;
using Unity.Mathematics;

using static Spaghet.Compiler.AST.AstNodeExtensions;
using Spaghet.Compiler.IntermediateRepresentation;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;

    [Serializable]
    public class IntToInt3<T> : AstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Int3;

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            int refCount = Output.Count;
            // An unconnected Input gives a null input reference; no type check or cast happens
            // here.
            var input = Input?.GenIR(visitedNodes);
            return new IntToInt3 { ASTNode = this, Input = input, RefCount = refCount };
        }

        public Tuple<AstNode<T>, int> Input;

        public List<AstNode<T>> Output;
    }
}
