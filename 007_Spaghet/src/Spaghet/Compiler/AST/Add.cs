/*
 * An addition node over any number of inputs held in Ins. Each input is lowered to IR first, then
 * a common type is chosen from the inputs' IR types. Every input is cast to that type, and the
 * type picks one of four typed add ops; any other type throws.
 */
using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;

namespace Spaghet.Compiler.AST
{
	[Serializable]
	public class Add<T> : AstNode<T>
	{
		public List<AstNode<T>> Output;

		protected override SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes) 
			=> TypeHelpers.CommonType<Tuple<AstNode<T>, int>>(Ins, 
				x => x.Item1.GetOutputType(visitedNodes ?? new Visited<T>()));

		protected override IntermediateRepresentation.IR GenIRImpl(Visited<T> visitedNodes)
		{
			// Inputs are lowered in list order through the shared visitedNodes, so a node reached
			// by two inputs is generated once and then reused from the cache. The int in each pair
			// is kept as it is.
			var inputs = Ins.MapList((x, i) => {
				var ir = x.Item1.GenIR(visitedNodes);
				return Tuple.Create(ir, x.Item2);
			});

			var type = TypeHelpers.CommonType(inputs, x => x.Item1.Type);

			// Casting happens after the common type is known, so mixed inputs all reach the add op
			// as one type.
			var castedInputs = TypeHelpers.Cast(inputs, type);

			var refCount = Output.Count;
			
			switch (type)
			{
				case SpaghetType.Int:
					return new IntermediateRepresentation.AddInts{
						ASTNode = this, 
						Inputs = castedInputs, 
						RefCount = refCount
					};
				case SpaghetType.Float:
					return new IntermediateRepresentation.AddFloats{
						ASTNode = this, 
						Inputs = castedInputs, 
						RefCount = refCount
					};
				case SpaghetType.Int3:
					return new IntermediateRepresentation.AddInt3s{
						ASTNode = this, 
						Inputs = castedInputs, 
						RefCount = refCount
					};
				case SpaghetType.Float3:
					return new IntermediateRepresentation.AddFloat3s{
						ASTNode = this, 
						Inputs = castedInputs, 
						RefCount = refCount
					};
				default:
					throw new Exception("Bug: Add.GenIR Type issue");
			}
		}

		public List<Tuple<AstNode<T>, int>> Ins = new List<Tuple<AstNode<T>, int>>();
	}
	
}
