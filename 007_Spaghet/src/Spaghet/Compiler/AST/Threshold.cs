/*
 * Lowers a threshold node with two value inputs and a signal into a ThresholdFloat or
 * ThresholdFloat3 instruction. The output type is the common float type of all three inputs. Each
 * input, including the signal, is cast to that type before the instruction is built.
 */
using Bounce.ManagedCollections;
using Spaghet.Compiler.IntermediateRepresentation;
using System;
using System.Collections.Generic;
using JsonObject = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;

namespace Spaghet.Compiler.AST
{
    [Serializable]
    public class Threshold<T> : AstNode<T>
    {
        public Tuple<AstNode<T>, int> Input0;
        public Tuple<AstNode<T>, int> Input1;
        public Tuple<AstNode<T>, int> Signal;

        public List<AstNode<T>> SelectedValue;

        /// <summary>
        /// A missing input adds the int.MaxValue sentinel to the common-type calculation in place
        /// of a real type.
        /// </summary>
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => TypeHelpers.CommonFloatType(x => x?.Item1.GetOutputType(visitedNodes) ?? (SpaghetType)int.MaxValue, Input0, Input1, Signal);
        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            // Every consumer of SelectedValue counts as one reference.
            int refCount = SelectedValue.Count;
            var type = GetOutputType();
            // Casting happens before the switch, so all three inputs already have the output type.
            var input0 = Input0.GenIR(visitedNodes).Cast(type);
            var input1 = Input1.GenIR(visitedNodes).Cast(type);
            var input2 = Signal.GenIR(visitedNodes).Cast(type);
            // Scalar types (Int, Float) share ThresholdFloat and vector types (Int3, Float3) share
            // ThresholdFloat3.
            switch (type)
            {
                case SpaghetType.Int:
                    return new ThresholdFloat { ASTNode = this, Input0 = input0, Input1 = input1, ThresholdSignal = input2, RefCount = refCount};
                case SpaghetType.Float:
                    return new ThresholdFloat { ASTNode = this, Input0 = input0, Input1 = input1, ThresholdSignal = input2, RefCount = refCount};
                case SpaghetType.Int3:
                    return new ThresholdFloat3 { ASTNode = this, Input0 = input0, Input1 = input1, ThresholdSignal = input2, RefCount = refCount};
                case SpaghetType.Float3:
                    return new ThresholdFloat3 { ASTNode = this, Input0 = input0, Input1 = input1, ThresholdSignal = input2, RefCount = refCount};
                default:
                    throw new Exception("Bug: Add.GenIR Type issue");
            }
        }
    }
}
