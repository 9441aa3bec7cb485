/*
 * Emits a per-frame constant float node with no inputs, lowered to a TempAssetYRot instruction
 * whose reference count is the number of nodes reading it.
 */
using Bounce.ManagedCollections;
using Spaghet.Compiler.IntermediateRepresentation;
using System;
using System.Collections.Generic;
using JsonObject = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;

namespace Spaghet.Compiler.AST
{
    [Serializable]
    public class TempAssetYRot<T> : PerFrameConstantAstNode<T>
    {
        public List<AstNode<T>> Output;

        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Float;
        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            int refCount = Output.Count;
            return new TempAssetYRot { ASTNode = this, RefCount = refCount };
        }
    }
}
