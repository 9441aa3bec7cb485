/*
 * Multiplies any number of inputs held in Ins. Each upstream node is generated and paired with the
 * int its edge carried, and the common type is taken from the generated IR types. Every input is
 * cast to that type, which selects MultiplyInts, MultiplyFloats, MultiplyInt3s or MultiplyFloat3s;
 * other types throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Spaghet.Compiler.IntermediateRepresentation;

using Bounce.ManagedCollections;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;

    [Serializable]
    public class Multiply<T> : AstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes)
        {
            return TypeHelpers.CommonType(Ins, x => x.Item1.GetOutputType(visitedNodes ?? new Visited<T>()));
        }

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            // Each IR reference keeps Item2 from its AST edge, not the position i in Ins.
            List<IRRef> inputs = Ins.MapList((x, i) => {
                IR ir = x.Item1.GenIR(visitedNodes);
                return System.Tuple.Create(ir, x.Item2);
            });

            // The type here comes from the generated IR, while GetOutputTypeImpl asks the AST
            // nodes.
            var type = TypeHelpers.CommonType(inputs, x => x.Item1.Type);
            var castedInputs = TypeHelpers.Cast(inputs, type);
            int refCount = Output.Count;

            switch (type)
            {
                case SpaghetType.Int:
                    return new MultiplyInts { ASTNode = this, Inputs = castedInputs, RefCount = refCount };

                case SpaghetType.Float:
                    return new MultiplyFloats { ASTNode = this, Inputs = castedInputs, RefCount = refCount };

                case SpaghetType.Int3:
                    return new MultiplyInt3s { ASTNode = this, Inputs = castedInputs, RefCount = refCount };

                case SpaghetType.Float3:
                    return new MultiplyFloat3s { ASTNode = this, Inputs = castedInputs, RefCount = refCount };

                default:
                    throw new Exception("Bug: Multiply.GenIR Type issue");
            }
        }

        /// <summary>
        /// Starts empty, so an unconnected Multiply has zero inputs rather than a null list.
        /// </summary>
        public List<Tuple<AstNode<T>, int>> Ins = new List<Tuple<AstNode<T>, int>>();
        
        public List<AstNode<T>> Output;
    }
}
