/*
 * Maps Input from the range InputRangeMin..InputRangeMax onto OutputRangeMin..OutputRangeMax. All
 * five sockets are generated and cast to one type chosen by TypeHelpers.CommonFloatType. A
 * RemapFloat or RemapFloat3 node then receives them, and other types throw. The reference count
 * comes from RemapedValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Spaghet.Compiler.IntermediateRepresentation;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;
    
    [Serializable]
    public class Remap<T> : AstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes)
        {
            // All five sockets take part in choosing the type, and each unconnected one counts as
            // Unknown. A null visited set falls back to a fresh one.
            return TypeHelpers.CommonFloatType(x => x == null ? SpaghetType.Unknown : x.Item1.GetOutputType(visitedNodes ?? new Visited<T>()), InputRangeMin, InputRangeMax, OutputRangeMin, OutputRangeMax, Input);
        }

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            // Consumers of the remapped result set the IR reference count.
            var refCount = RemapedValue.Count;
            var type = GetOutputType();
            // Every socket is used without a null check, so all five must be connected before
            // GenIR. Each is cast to the same type so the IR node sees uniform operands.
            var inputRangeMin = InputRangeMin.GenIR(visitedNodes).Cast(type);
            var inputRangeMax = InputRangeMax.GenIR(visitedNodes).Cast(type);

            var outputRangeMin = OutputRangeMin.GenIR(visitedNodes).Cast(type);
            var outputRangeMax = OutputRangeMax.GenIR(visitedNodes).Cast(type);

            var input = Input.GenIR(visitedNodes).Cast(type);

            switch (type)
            {
                // Int and Float both select the scalar RemapFloat node, and Int3 and Float3 both
                // select RemapFloat3; only the cast applied to the operands differs.
                case SpaghetType.Int:
                    return new RemapFloat { ASTNode = this, InputRangeMin = inputRangeMin, InputRangeMax = inputRangeMax, OutputRangeMin = outputRangeMin, OutputRangeMax = outputRangeMax, Input = input, RefCount = refCount };

                case SpaghetType.Float:
                    return new RemapFloat { ASTNode = this, InputRangeMin = inputRangeMin, InputRangeMax = inputRangeMax, OutputRangeMin = outputRangeMin, OutputRangeMax = outputRangeMax, Input = input, RefCount = refCount };

                case SpaghetType.Int3:
                    return new RemapFloat3 { ASTNode = this, InputRangeMin = inputRangeMin, InputRangeMax = inputRangeMax, OutputRangeMin = outputRangeMin, OutputRangeMax = outputRangeMax, Input = input, RefCount = refCount };

                case SpaghetType.Float3:
                    return new RemapFloat3 { ASTNode = this, InputRangeMin = inputRangeMin, InputRangeMax = inputRangeMax, OutputRangeMin = outputRangeMin, OutputRangeMax = outputRangeMax, Input = input, RefCount = refCount };
            }
            throw new Exception("Bug: Add.GenIR Type issue");
        }

        public Tuple<AstNode<T>, int> InputRangeMin;
        public Tuple<AstNode<T>, int> InputRangeMax;

        public Tuple<AstNode<T>, int> OutputRangeMin;
        public Tuple<AstNode<T>, int> OutputRangeMax;

        public Tuple<AstNode<T>, int> Input;
        public List<AstNode<T>> RemapedValue;
    }
}
