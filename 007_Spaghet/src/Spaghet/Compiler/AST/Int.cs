/*
 * Emits a constant IntLiteral typed Int that carries Value, with one reference per node listed in
 * Output.
 */
using System;
using System.Collections.Generic;

using Spaghet.Compiler.IntermediateRepresentation;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;
    
    [Serializable]
    public class Int<T> : LiteralAstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Int;

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            int refCount = Output.Count;
            return new IntLiteral { ASTNode = this, Value = Value, RefCount = refCount };
        }
        /// <summary>
        /// The constant emitted; the node has no input sockets.
        /// </summary>
        public int Value;

        public List<AstNode<T>> Output;
    }
}
