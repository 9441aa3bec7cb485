/*
 * Declares empty base classes for literal and per-frame-constant AST nodes, plus empty
 * serializable GenericInput and GenericOutput classes.
 */
using System;
using UnityEngine;

namespace Spaghet.Compiler.AST
{
	// Base classes
	public abstract class LiteralAstNode<T> : AstNode<T>
	{
		
	}
	
	public abstract class PerFrameConstantAstNode<T> : AstNode<T>
	{
		
	}

	// Edit Mode Inputs
	[Serializable]
	public class GenericInput
	{
	}
	
	[Serializable]
	public class GenericOutput
	{
	}
}
