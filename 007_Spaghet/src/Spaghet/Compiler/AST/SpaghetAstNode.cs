/*
 * Defines the AST node base class and the traversal state shared across one walk of the graph.
 * Visited<T> keeps a stack of the nodes on the current path, used to catch cycles, and a cache of
 * the IR already built for each node. GenIR and the internal GetOutputType push the node, assert
 * it was not already on the path, do their work and pop it again, so child calls must nest inside
 * their parent's push and pop.
 */
using System;
using System.Collections.Generic;
using Bounce;

namespace Spaghet.Compiler.AST
{
	public class Visited<T>
	{
		public bool PushNode(AstNode<T> item)
		{
			if (_stack.Contains(item))
			{
				return true;
			}
			else
			{
				_stack.Add(item);
				return false;
			}
		}

		/// <summary>
		/// Removes the most recent push, which relies on pushes and drops pairing in last-in,
		/// first-out order.
		/// </summary>
		public void DropNode()
		{
			_stack.RemoveAt(_stack.Count - 1);
		}

		public bool TryGetIR(AstNode<T> node, out IntermediateRepresentation.IR ir)
		{
			return _visited.TryGetValue(node, out ir);
		}

		public void TrackIR(AstNode<T> node, IntermediateRepresentation.IR ir)
		{
			// A node may be cached only once per Visited; GenIR calls this only after TryGetIR has
			// missed.
			BDebug.AssertHard(!_visited.ContainsKey(node), 
				"BUG: Somehow we've added IR for the same node twice");
			_visited[node] = ir;
		}

		readonly Dictionary<AstNode<T>, IntermediateRepresentation.IR> _visited = 
			new Dictionary<AstNode<T>, IntermediateRepresentation.IR>();
		
		// This is less efficient, but the graph should be built at most once
		// and cached, so no big deal
		readonly List<AstNode<T>> _stack = new List<AstNode<T>>();
	}

	public abstract class AstNode<T>
	{
		public T GraphNode;
		
		protected abstract SpaghetType GetOutputTypeImpl(Visited<T> visitedNodes);

		protected abstract IntermediateRepresentation.IR GenIRImpl(Visited<T> visitedNodes);
		
		/// <summary>
		/// This overload calls GetOutputTypeImpl directly, so the node itself is never pushed onto
		/// the new stack.
		/// </summary>
		public SpaghetType GetOutputType() => GetOutputTypeImpl(new Visited<T>());

		internal SpaghetType GetOutputType(Visited<T> visitedNodes)
		{
			BDebug.AssertHard(!visitedNodes.PushNode(this), "Cycle found in graph");
			var ot = GetOutputTypeImpl(visitedNodes);
			visitedNodes.DropNode();
			return ot;
		}

		public IntermediateRepresentation.IR GenIR()
		{
			var visitedNodes = new Visited<T>();
			return GenIR(visitedNodes);
		}
		
		public IntermediateRepresentation.IR GenIR(Visited<T> visitedNodes)
		{
			// The cycle check runs before the cache lookup, so even a node that is already cached
			// is tested against the current path.
			BDebug.AssertHard(!visitedNodes.PushNode(this), "Cycle found in graph");
			if (!visitedNodes.TryGetIR(this, out var ir))
			{
				ir = GenIRImpl(visitedNodes);
				visitedNodes.TrackIR(this, ir);
			}
			visitedNodes.DropNode();
			return ir;
		}
	}
	
	public static class AstNodeExtensions
	{
		/// <summary>
		/// This overload starts a fresh Visited, so nothing cached by an outer traversal is reused.
		/// </summary>
		public static System.Tuple<IntermediateRepresentation.IR, int> GenIR<T>(this System.Tuple<AstNode<T>, int> pair) => new System.Tuple<IntermediateRepresentation.IR, int>(pair.Item1.GenIR(), pair.Item2);
		public static System.Tuple<IntermediateRepresentation.IR, int> GenIR<T>(this System.Tuple<AstNode<T>, int> pair, Visited<T> visitedNodes) => new System.Tuple<IntermediateRepresentation.IR, int>(pair.Item1.GenIR(visitedNodes), pair.Item2);
	}

}
