/*
 * A curve resource node. It reports SpaghetType.Curve, keeps a ResourceIndex, and has no IR of its
 * own, so calling GenIR on it throws.
 */
using System;
using System.Collections.Generic;

namespace Spaghet.Compiler.AST
{
	[Serializable]
	public class Curve<T> : AstNode<T>
	{
		public List<AstNode<T>> Output;
		public int ResourceIndex;
		
		protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) 
			=> SpaghetType.Curve;

		protected override IntermediateRepresentation.IR GenIRImpl(Visited<T> visitedNodes)
		{
			throw new Exception("GenIR should not have been called on this ast node");
		}
	}
}
