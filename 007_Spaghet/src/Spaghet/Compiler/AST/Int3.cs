/*
 * Integer form of a three-component value. With no component socket wired, it emits one
 * Int3Literal from X, Y and Z. With any socket wired, it emits a ComposeInt3 over the upstream
 * values and fills each unwired component with an IntLiteral of RefCount 1 at output index 0.
 */
using System;
using System.Collections.Generic;
using Unity.Mathematics;

using Spaghet.Compiler.IntermediateRepresentation;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;
    
    public class Int3<T> : LiteralAstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Int3;

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            int refCount = Output.Count;

            if ((InX ?? InY ?? InZ) != null)
            {
                // These inputs are not cast, so each wired component reaches ComposeInt3 with
                // whatever type its source generates.
                var inputs = new List<IRRef>
                {
                    InX?.GenIR(visitedNodes) ?? new IRRef(new IntLiteral() { ASTNode = this, Value = X, RefCount = 1 }, 0),
                    InY?.GenIR(visitedNodes) ?? new IRRef(new IntLiteral() { ASTNode = this, Value = Y, RefCount = 1 }, 0),
                    InZ?.GenIR(visitedNodes) ?? new IRRef(new IntLiteral() { ASTNode = this, Value = Z, RefCount = 1 }, 0),
                };

                return new ComposeInt3 { ASTNode = this, Inputs = inputs, RefCount = refCount };
            }
            else
            {
                return new Int3Literal { ASTNode = this, Value = new int3(X, Y, Z), RefCount = refCount };
            }
        }

        public Tuple<AstNode<T>, int> InX;
        public Tuple<AstNode<T>, int> InY;
        public Tuple<AstNode<T>, int> InZ;
        public int X;
        public int Y;
        public int Z;

        public List<AstNode<T>> Output;
    }
}
