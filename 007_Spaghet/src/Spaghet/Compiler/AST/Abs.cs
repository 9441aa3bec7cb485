/*
 * An absolute-value node. Its output type follows its single input's type, and GenIR emits the
 * typed absolute-value IR op for that type, with RefCount set to the number of nodes in Output.
 */
using System;
using System.Collections.Generic;

namespace Spaghet.Compiler.AST
{
	[Serializable]
	public class Abs<T> : AstNode<T>
	{
		/// <summary>
		/// Input pairs the upstream node with an int, which GenIR carries unchanged into the IR
		/// input tuple.
		/// </summary>
		public Tuple<AstNode<T>, int> Input;
		public List<AstNode<T>> Output;
		
		protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) 
		{
			var inputPair = Input;
			// With no Input, the result is Int32.MaxValue cast to SpaghetType rather than a throw.
			var input = inputPair == null 
				? Int32.MaxValue 
				: (int)inputPair.Item1.GetOutputType(visitedNodes);
			return (SpaghetType)input;
		}

		protected override IntermediateRepresentation.IR GenIRImpl(Visited<T> visitedNodes)
		{
			var refCount = Output.Count;
			
			var input = Input.GenIR(visitedNodes);

			// The type is recomputed through the public GetOutputType, which starts a fresh
			// Visited instead of reusing visitedNodes.
			var type = GetOutputType();
			switch (type)
			{
				case SpaghetType.Int:
					return new IntermediateRepresentation.AbsInt{
						ASTNode = this, 
						Input = input, 
						RefCount = refCount
					};
				case SpaghetType.Float:
					return new IntermediateRepresentation.AbsFloat{
						ASTNode = this, 
						Input = input, 
						RefCount = refCount
					};
				case SpaghetType.Int3:
					return new IntermediateRepresentation.AbsInt3{
						ASTNode = this, 
						Input = input, 
						RefCount = refCount
					};
				case SpaghetType.Float3:
					return new IntermediateRepresentation.AbsFloat3{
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
