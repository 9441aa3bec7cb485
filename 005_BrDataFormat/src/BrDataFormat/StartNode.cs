/*
 * Entry node of the state graph, exposing one output port that takes a single edge.
 */
using GraphProcessor;
using UnityEngine;
using System;

namespace BrDataFormat
{
	[Serializable, NodeMenuItem("Start")]
	public class StartNode : StateMachineNode
	{
		public override string			name => "Starting State";
		[Output(name = "On Start", allowMultiple = false)]
		public StateTransition		output;
	}
}
