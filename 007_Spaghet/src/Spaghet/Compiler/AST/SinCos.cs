/*
 * Lowers a node that produces both sine and cosine of one input into a SinCosFloat or SinCosFloat3
 * instruction. The output type is the input's type passed through ToFloatType. When the output
 * type is Int or Int3, the input IR is cast to Float or Float3 before the instruction is built.
 */
using Bounce.ManagedCollections;
using Spaghet.Compiler.IntermediateRepresentation;
using System;
using System.Collections.Generic;
using JsonObject = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;

namespace Spaghet.Compiler.AST
{
    [Serializable]
    public class SinCos<T> : AstNode<T>
    {
        public Tuple<AstNode<T>, int> Input;

        public List<AstNode<T>> Sin;
        public List<AstNode<T>> Cos;

        /// <summary>
        /// With no Input, the int.MaxValue sentinel is passed to ToFloatType in place of a real
        /// type.
        /// </summary>
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => (Input?.Item1.GetOutputType(visitedNodes) ?? (SpaghetType)int.MaxValue).ToFloatType();
        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            // Both result lists share one instruction, so its reference count is their sum: two
            // Sin consumers and one Cos consumer give 3.
            int refCount = Sin.Count + Cos.Count;
            var type = GetOutputType();
            var input = Input.GenIR(visitedNodes);
            // Int and Float share one instruction class, as do Int3 and Float3; the integer
            // branches differ only in casting the input first.
            switch (type)
            {
                case SpaghetType.Int:
                    return new SinCosFloat { ASTNode = this, Input = input.Cast(SpaghetType.Float), RefCount = refCount};
                case SpaghetType.Int3:
                    return new SinCosFloat3 { ASTNode = this, Input = input.Cast(SpaghetType.Float3), RefCount = refCount};
                case SpaghetType.Float:
                    return new SinCosFloat { ASTNode = this, Input = input, RefCount = refCount};
                case SpaghetType.Float3:
                    return new SinCosFloat3 { ASTNode = this, Input = input, RefCount = refCount};
                default:
                    throw new Exception("Bug: Add.GenIR Type issue");
            }
        }
    }
}
