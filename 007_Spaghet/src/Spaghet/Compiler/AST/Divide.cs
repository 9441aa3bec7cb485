/*
 * A division node over the inputs in Ins, lowered like Add except that TypeHelpers.CommonFloatType
 * chooses the type. Each input is lowered to IR and cast to that type. Int and Float then give
 * DivideFloats, and Int3 and Float3 give DivideFloat3s.
 */
using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;

namespace Spaghet.Compiler.AST
{
	[Serializable]
	public class Divide<T> : AstNode<T>
	{
		/// <summary>
		/// Unlike Add.Ins, this list has no initializer, so it must be assigned before
		/// GetOutputType or GenIR is called.
		/// </summary>
		public List<Tuple<AstNode<T>, int>> Ins;
		public List<AstNode<T>> Output;
		
		protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) 
			=> TypeHelpers.CommonFloatType(Ins, x => x.Item1.GetOutputType(visitedNodes ?? new Visited<T>()));

		protected override IntermediateRepresentation.IR GenIRImpl(Visited<T> visitedNodes)
		{
			var inputs = Ins.MapList((x, i) => {
				var ir = x.Item1.GenIR(visitedNodes);
				return Tuple.Create(ir, x.Item2);
			});

			// The type is chosen from the lowered IR types rather than from GetOutputType, so this
			// walk does not start a second Visited.
			var type = TypeHelpers.CommonFloatType(inputs, x => x.Item1.Type);

			var castedInputs = TypeHelpers.Cast(inputs, type);
			
			var refCount = Output.Count;

			switch (type)
			{
				case SpaghetType.Int:
					return new IntermediateRepresentation.DivideFloats{
						ASTNode = this, 
						Inputs = castedInputs, 
						RefCount = refCount
					};
				case SpaghetType.Int3:
					return new IntermediateRepresentation.DivideFloat3s{
						ASTNode = this, 
						Inputs = castedInputs, 
						RefCount = refCount
					};
				case SpaghetType.Float:
					return new IntermediateRepresentation.DivideFloats{
						ASTNode = this, 
						Inputs = castedInputs, 
						RefCount = refCount
					};
				case SpaghetType.Float3:
					return new IntermediateRepresentation.DivideFloat3s{
						ASTNode = this, 
						Inputs = castedInputs, 
						RefCount = refCount
					};
				default:
					throw new Exception("Bug: Divide.GenIR Type issue");
			}
		}
	}
	
}
