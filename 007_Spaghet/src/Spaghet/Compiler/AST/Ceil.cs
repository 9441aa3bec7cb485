/*
 * A ceiling node whose output type is the int form of its input's type, given by
 * TypeHelpers.ToIntType.
 */
using System;
using System.Collections.Generic;

namespace Spaghet.Compiler.AST
{
	[Serializable]
	public class Ceil<T> : AstNode<T>
	{
		public Tuple<AstNode<T>, int> Input;
		public List<AstNode<T>> Output;
		
		protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) 
		{
			var inputPair = Input;
			// A null Input gives Int32.MaxValue cast to SpaghetType before ToIntType is applied.
			var input = inputPair == null 
				? Int32.MaxValue 
				: (int)inputPair.Item1.GetOutputType(visitedNodes ?? new Visited<T>());
			return TypeHelpers.ToIntType((SpaghetType)input);
		}

		protected override IntermediateRepresentation.IR GenIRImpl(Visited<T> visitedNodes)
		{
			var refCount = Output.Count;
			
			var input = Input.GenIR(visitedNodes);
			
			// The switch reads the input's IR type, not this node's output type. Int and Int3
			// inputs already hold whole numbers, so they pass through unchanged, while Float and
			// Float3 inputs get a ceiling op.
			switch (input.Item1.Type)
			{
				case SpaghetType.Int:
				case SpaghetType.Int3:
					return new IntermediateRepresentation.PassthroughValue{
						ASTNode = this, 
						Input = input, 
						RefCount = refCount
					};
				case SpaghetType.Float:
					return new IntermediateRepresentation.CeilFloat{
						ASTNode = this, 
						Input = input, 
						RefCount = refCount
					};
				case SpaghetType.Float3:
					return new IntermediateRepresentation.CeilFloat3{
						ASTNode = this, 
						Input = input, 
						RefCount = refCount
					};
				default:
					throw new Exception("Bug: Add.GenIR Type issue");
			}
		}
	}
	
}
