/*
 * Produces a random value whose type comes from ValueType. The optional seed input is generated
 * and cast to Float. It is then passed, with UpdateMode and the Min/Max range, to RandomFloat,
 * RandomInt, RandomFloat3 or RandomInt3, and an unhandled ValueType throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Spaghet.Compiler.IntermediateRepresentation;

namespace Spaghet.Compiler.AST
{
    using IRRef = Tuple<IR, int>;

    [Serializable]
    public class Random<T> : LiteralAstNode<T>
    {
        /// <summary>
        /// The output type is a direct enum cast from RandomValueType, so the two enums must share
        /// numeric values for each case.
        /// </summary>
        protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => (SpaghetType)ValueType;

        protected override IR GenIRImpl(Visited<T> visitedNodes)
        {
            // When InputSeed is unconnected, the null-conditional yields null and that null goes
            // into the Cast extension.
            var seed = (InputSeed?.GenIR(visitedNodes)).Cast(SpaghetType.Float);
            int refCount = Output.Count;

            switch (ValueType)
            {
                case RandomValueType.Float:
                    return new RandomFloat { ASTNode = this, Input = seed, UpdateMode = UpdateMode, Min = (float)Min, Max = (float)Max, RefCount = refCount };

                case RandomValueType.Int:
                    // Min and Max are stored as double and narrowed for each variant; the int
                    // casts truncate toward zero, e.g. a Min of -1.7 becomes -1.
                    return new RandomInt { ASTNode = this, Input = seed, UpdateMode = UpdateMode, Min = (int)Min, Max = (int)Max, RefCount = refCount };

                case RandomValueType.Float3:
                    return new RandomFloat3 { ASTNode = this, Input = seed, UpdateMode = UpdateMode, Min = (float)Min, Max = (float)Max, RefCount = refCount };

                case RandomValueType.Int3:
                    return new RandomInt3 { ASTNode = this, Input = seed, UpdateMode = UpdateMode, Min = (int)Min, Max = (int)Max, RefCount = refCount };
            }
            throw new Exception("Bug: Add.GenIR Type issue");
        }

        public RandomUpdateMode UpdateMode = RandomUpdateMode.AssetLocal;
        public RandomValueType ValueType = RandomValueType.Float;
        /// <summary>
        /// With the defaults the range is -1 to 1.
        /// </summary>
        public double Min = -1;
        public double Max = 1;
        public ValueClustering ValueClustering = ValueClustering.None;

        public Tuple<AstNode<T>, int> InputSeed;

        public List<AstNode<T>> Output;
    }
}
