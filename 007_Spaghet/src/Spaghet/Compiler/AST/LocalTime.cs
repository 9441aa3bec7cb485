/*
 * Emits a LocalTime IR node typed Float, with one reference per consumer in Output.
 */
using Spaghet.Compiler.IntermediateRepresentation;
using System;
using System.Collections.Generic;

namespace Spaghet.Compiler.AST
{
    [Serializable]
    public class LocalTime<T> : PerFrameConstantAstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Float;

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            int refCount = Output.Count;
            return new LocalTime { ASTNode = this, RefCount = refCount };
        }

        public List<AstNode<T>> Output;
    }
}
