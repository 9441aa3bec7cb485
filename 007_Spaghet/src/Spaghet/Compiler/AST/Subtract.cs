/*
 * Lowers a subtraction over a list of inputs into one of four typed instructions. Each input is
 * generated first, and its paired integer is kept. All inputs are then cast to the common type of
 * the generated IR, and that type selects the instruction class.
 */
using Bounce.ManagedCollections;
using Spaghet.Compiler.IntermediateRepresentation;
using System;
using System.Collections.Generic;
using JsonObject = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;
using System.Linq;

namespace Spaghet.Compiler.AST
{
    [Serializable]
    public class Subtract<T> : AstNode<T>
    {
        public List<Tuple<AstNode<T>, int>> Ins;

        public List<AstNode<T>> Output;

        /// <summary>
        /// Before any IR exists, the reported type is the common type of the inputs' AST output
        /// types.
        /// </summary>
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => Ins.CommonType(x => x.Item1.GetOutputType(visitedNodes));
        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            // Each generated input stays paired with its original integer (Item2), so that value
            // reaches the instruction unchanged.
            var ins = Ins.MapList((x, i) =>
            {
                var input = x.Item1.GenIR(visitedNodes);
                return Tuple.Create(input, x.Item2);
            });
            // Here the common type comes from the generated IR types, not the AST types, and it
            // decides the branch below.
            var type = ins.CommonType(x => x.Item1.Type);
            // Every input is converted to the common type, so the chosen instruction receives
            // operands of a single type.
            var sorted = ins.Cast(type);
            var refCount = Output.Count;
            switch (type)
            {
                case SpaghetType.Int:
                    return new SubtractInts { ASTNode = this, Inputs = sorted, RefCount = refCount};
                case SpaghetType.Float:
                    return new SubtractFloats { ASTNode = this, Inputs = sorted, RefCount = refCount};
                case SpaghetType.Int3:
                    return new SubtractInt3s { ASTNode = this, Inputs = sorted, RefCount = refCount};
                case SpaghetType.Float3:
                    return new SubtractFloat3s { ASTNode = this, Inputs = sorted, RefCount = refCount};
                default:
                    throw new Exception("Bug: Subtract.GenIR Type issue");
            }
        }
    }
}
