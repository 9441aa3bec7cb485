/*
 * A float literal node. Its output type is always Float, and its IR is a FloatLiteral carrying
 * Value, with RefCount set to the number of nodes in Output.
 */
using System;
using System.Collections.Generic;

namespace Spaghet.Compiler.AST
{
	[Serializable]
	public class Float<T> : LiteralAstNode<T>
	{
		public float Value;
		public List<AstNode<T>> Output;
		
		protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) => SpaghetType.Float;

		protected override IntermediateRepresentation.IR GenIRImpl(Visited<T> visitedNodes)
		{
			var refCount = Output.Count;
			return new IntermediateRepresentation.FloatLiteral() { ASTNode = this, Value = Value, RefCount = refCount };
		}
	}
}
