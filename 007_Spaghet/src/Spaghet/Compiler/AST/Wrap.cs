/*
 * Lowers a wrap node to a WrapFloat instruction. Its single input is cast to Float, and the node's
 * Min and Max bounds are copied into the instruction.
 */
using Bounce.ManagedCollections;
using Spaghet.Compiler.IntermediateRepresentation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Spaghet.Compiler.AST
{
    [Serializable]
    public class Wrap<T> : AstNode<T>
    {
        public Tuple<AstNode<T>, int> Input;

        public List<AstNode<T>> Output;

        /// <summary>
        /// Min and Max are copied as they stand; nothing in this class checks their order.
        /// </summary>
        public float Min;
        public float Max;

        /// <summary>
        /// The reported type is float, matching the IR, which always works on a float input.
        /// </summary>
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Float;
        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            int refCount = Output.Count;
            // A missing Input leaves the input IR null before the cast.
            var input = Input?.GenIR(visitedNodes);
            return new WrapFloat { ASTNode = this, Input = input.Cast(SpaghetType.Float), RefCount = refCount, Min = Min, Max = Max};
        }
    }
}
