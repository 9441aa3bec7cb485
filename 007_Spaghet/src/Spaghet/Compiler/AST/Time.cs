/*
 * Emits the current time as a per-frame constant float node with no inputs, lowered to a Time
 * instruction whose reference count is the number of nodes reading it.
 */
using Bounce.ManagedCollections;
using Spaghet.Compiler.IntermediateRepresentation;
using System;
using System.Collections.Generic;
using JsonObject = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;

namespace Spaghet.Compiler.AST
{
    [Serializable]
    public class Time<T> : PerFrameConstantAstNode<T>
    {
        public List<AstNode<T>> Output;

        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Float;
        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            int refCount = Output.Count;
            // Fully qualified so that the IR Time class is built rather than this generic AST
            // class.
            return new IntermediateRepresentation.Time { ASTNode = this, RefCount = refCount };
        }
    }
}
