/*
 * Void-typed terminal node that gathers every entry of Ins into one Output IR node. Inputs and
 * OutputBehaviours are paired by index, and the i-th input is cast to the InputType of the i-th
 * ScriptOutput.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bounce.ManagedCollections;
using Bounce;
using Spaghet.Compiler.IntermediateRepresentation;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;

    [Serializable]
    public class Output<T> : AstNode<T>
    {
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Void;

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            // Because of the index pairing, the two lists must have equal length; otherwise the
            // hard assert stops generation.
            BDebug.AssertHard(Ins.Count == OutputBehaviours.Count);
            List<IRRef> inputs = Ins.MapList((x, i) => {
                IR ir = x.Item1.GenIR(visitedNodes);
                return System.Tuple.Create(ir, x.Item2);
            });

            var castedInputs = inputs.MapList((x, i) => x.Cast(OutputBehaviours[i].InputType));

            // RefCount is fixed at 1 because this node keeps no list of consumers.
            return new Output{ ASTNode = this, Inputs = castedInputs, OutputBehaviours = this.OutputBehaviours, RefCount = 1 };
        }

        public List<Tuple<AstNode<T>, int>> Ins = new List<Tuple<AstNode<T>, int>>();
        public List<ScriptOutput> OutputBehaviours = new List<ScriptOutput>();
    }
}
