/*
 * Builds the intermediate form for sampling a curve: a time input and a reference to a curve node
 * become one float SampleCurve instruction. Only the curve node's resource index is passed on, and
 * the reference count is the number of downstream consumers in Output.
 */
using Bounce.ManagedCollections;
using Spaghet.Compiler.IntermediateRepresentation;
using System;
using System.Collections.Generic;
using JsonObject = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;

namespace Spaghet.Compiler.AST
{
    [Serializable]
    public class Sample<T> : AstNode<T>
    {
        public Tuple<AstNode<T>, int> InputTime;
        public Tuple<AstNode<T>, int> InputCurve;

        public List<AstNode<T>> Output;

        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Float;
        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            int refCount = Output.Count;
            // InputTime may be absent; the IR input is then null.
            var input = InputTime?.GenIR(visitedNodes);
            // The node linked through InputCurve must be a Curve<T>; any other node type makes
            // this cast throw.
            var curveIndex = ((Curve<T>)InputCurve.Item1).ResourceIndex;
            return new SampleCurve
            {
                ASTNode = this,
                Input = input, CurveIndex = curveIndex, RefCount = refCount
            };
        }
    }
}
