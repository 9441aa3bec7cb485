/*
 * Turns two inputs into a single IR node that yields both their minimum and their maximum. Both
 * inputs are generated and cast to the common type of the pair. That type selects MinMaxInt,
 * MinMaxFloat, MinMaxInt3 or MinMaxFloat3, and any other common type throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Spaghet.Compiler.IntermediateRepresentation;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;

    // a node that takes in two inputs and outputs two destinations - the min and the max of the inputs
    [Serializable]
    public class MinMax<T>: AstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes)
        {
            // An unconnected input counts as Unknown when the common type is worked out.
            return TypeHelpers.CommonType(x => x == null ? SpaghetType.Unknown : x.Item1.GetOutputType(visitedNodes ?? new Visited<T>()), Input0, Input1);
        }

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            // One IR node feeds two output lists, so its reference count sums both; e.g. 2 Min
            // consumers and 1 Max consumer give 3.
            var refCount = Min.Count + Max.Count;
            var type = GetOutputType();

            // Casting both operands to the shared type means each typed variant receives matching
            // inputs. Both sockets are used without null checks.
            var input0 = Input0.GenIR(visitedNodes).Cast(type);
            var input1 = Input1.GenIR(visitedNodes).Cast(type);
            switch (type) 
            {
                case SpaghetType.Int:
                    return new MinMaxInt { ASTNode = this, Input0 = input0, Input1 = input1, RefCount = refCount };

                case SpaghetType.Float:
                    return new MinMaxFloat { ASTNode = this, Input0 = input0, Input1 = input1, RefCount = refCount };

                case SpaghetType.Int3:
                    return new MinMaxInt3 { ASTNode = this, Input0 = input0, Input1 = input1, RefCount = refCount };

                case SpaghetType.Float3:
                    return new MinMaxFloat3 { ASTNode = this, Input0 = input0, Input1 = input1, RefCount = refCount };
            }
            throw new Exception("Bug: Add.GenIR Type issue");
        }

        public List<AstNode<T>> Min;
        public List<AstNode<T>> Max;

        public Tuple<AstNode<T>, int> Input0;
        public Tuple<AstNode<T>, int> Input1;
    }
}
