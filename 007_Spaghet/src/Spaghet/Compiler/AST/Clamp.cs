/*
 * A clamp node with three inputs, Min, Max and Input. Its output type comes from
 * TypeHelpers.CommonFloatType over all three, and GenIR casts each input to that type before
 * choosing the clamp op.
 */
using System;
using System.Collections.Generic;

namespace Spaghet.Compiler.AST
{
	[Serializable]
	public class Clamp<T> : AstNode<T>
	{
		public Tuple<AstNode<T>, int> Min;
		public Tuple<AstNode<T>, int> Max;
		public Tuple<AstNode<T>, int> Input;
		
		/// <summary>
		/// ClampedValue holds the downstream nodes, and its count becomes the IR RefCount.
		/// </summary>
		public List<AstNode<T>> ClampedValue;
		
		protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) 
			=> TypeHelpers.CommonFloatType<Tuple<AstNode<T>, int>>(
				x => (SpaghetType)(x != null
					? (int)x.Item1.GetOutputType(visitedNodes ?? new Visited<T>())
					: Int32.MaxValue), 
				Min, Max, Input);

		protected override IntermediateRepresentation.IR GenIRImpl(Visited<T> visitedNodes)
		{
			var refCount = ClampedValue.Count;
			
			var outputType = GetOutputType();
			
			var min = TypeHelpers.Cast(Min.GenIR(visitedNodes), outputType);
			var max = TypeHelpers.Cast(Max.GenIR(visitedNodes), outputType);
			var input = TypeHelpers.Cast(Input.GenIR(visitedNodes), outputType);

			// Int and Float both produce ClampFloat, and Int3 and Float3 both produce ClampFloat3,
			// so the op depends only on scalar versus three-component.
			switch (outputType)
			{
				case SpaghetType.Int:
					return new IntermediateRepresentation.ClampFloat{
						ASTNode = this, 
						Min = min,
						Max = max,
						Input = input,
						RefCount = refCount
					};
				case SpaghetType.Float:
					return new IntermediateRepresentation.ClampFloat{
						ASTNode = this, 
						Min = min,
						Max = max,
						Input = input,
						RefCount = refCount
					};
				case SpaghetType.Int3:
					return new IntermediateRepresentation.ClampFloat3{
						ASTNode = this, 
						Min = min,
						Max = max,
						Input = input,
						RefCount = refCount
					};
				case SpaghetType.Float3:
					return new IntermediateRepresentation.ClampFloat3{
						ASTNode = this, 
						Min = min,
						Max = max,
						Input = input,
						RefCount = refCount
					};
				default:
					throw new Exception("Bug: Add.GenIR Type issue");
			}
		}
	}
	
}
