/*
 * Builds a three-component float value. When no component socket is wired, it emits one constant
 * Float3Literal from X, Y and Z. Otherwise it emits a ComposeFloat3 whose three inputs are the
 * wired upstream values or per-component FloatLiteral nodes, each cast to Float.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;

using Spaghet.Compiler.IntermediateRepresentation;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;
    
    public class Float3<T> : LiteralAstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Float3;

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            // The reference count equals the number of downstream consumers listed in Output.
            int refCount = Output.Count;

            // The ?? chain is non-null when any socket is connected, so one wired component forces
            // composition; e.g. only InY wired gives inputs (literal X, InY, literal Z). The
            // fallback literals have RefCount 1 because only the compose node reads them.
            if ((InX ?? InY ?? InZ) != null)
            {
                var inputs = new List<IRRef>
                {
                    (InX?.GenIR(visitedNodes) ?? new IRRef(new FloatLiteral() { ASTNode = this, Value = X, RefCount = 1 }, 0)).Cast(SpaghetType.Float),
                    (InY?.GenIR(visitedNodes) ?? new IRRef(new FloatLiteral() { ASTNode = this, Value = Y, RefCount = 1 }, 0)).Cast(SpaghetType.Float),
                    (InZ?.GenIR(visitedNodes) ?? new IRRef(new FloatLiteral() { ASTNode = this, Value = Z, RefCount = 1 }, 0)).Cast(SpaghetType.Float)
                };

                return new ComposeFloat3 { ASTNode = this, Inputs = inputs, RefCount = refCount };
            }
            else
            {
                return new Float3Literal { ASTNode = this, Value = new float3(X, Y, Z), RefCount = refCount };
            }
        }

        public Tuple<AstNode<T>, int> InX;
        public Tuple<AstNode<T>, int> InY;
        public Tuple<AstNode<T>, int> InZ;
        public float X;
        public float Y;
        public float Z;

        public List<AstNode<T>> Output;
    }
}
