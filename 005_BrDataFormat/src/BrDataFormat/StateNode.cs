/*
 * Editor node for one named state whose menu buttons become its output ports. It has a single
 * input port that accepts many edges, and one single-edge output per Button entry, labelled with
 * that entry's name. Process and the custom port hooks move no data.
 */
using System;
using System.Collections.Generic;
using GraphProcessor;
using UnityEngine;

namespace BrDataFormat
{
	[Serializable]
	[NodeMenuItem("State")]
	public class StateNode : StateMachineNode
	{
		[Input]
		public StateTransition input;

		[Output]
		public StateTransition output;

		public override string	name => "State[" + _stateName + "]";

		[SerializeField, HideInInspector]
		string		_stateName;

		[SerializeField, HideInInspector]
		Menu		_menu;

		public string StateName => _stateName;
		/// <summary>
		/// Creates and stores an empty menu on first read, so this property never returns null.
		/// </summary>
		public Menu Menu => _menu ?? (_menu = new Menu());
		public void SetStateName(string name)
		{
			_stateName = name;
		}

		protected override void Process()
		{
			output = null;
		}

		[CustomPortBehavior(nameof(input))]
		IEnumerable<PortData> GetPortsForInputs(List<SerializableEdge> edges)
		{
			var portData = new PortData();
			portData.displayName = "In";
			portData.displayType = typeof(StateTransition);
			portData.identifier = "0";
			portData.acceptMultipleEdges = true;
			yield return portData;
		}

		[CustomPortBehavior(nameof(output))]
		IEnumerable<PortData> GetPortsForOutputs(List<SerializableEdge> edges)
		{
			// Reads the field directly, so a state without a menu gets no output ports and no menu
			// is created here.
			if(_menu != null)
			{
				var entries = _menu.Entries;
				for(int len = entries.Count, i = 0; i < len; ++i)
				{
					var entry = entries[i];
					// Identifiers are list indices, so non-button entries leave gaps and
					// reordering entries changes which entry an existing identifier names.
					if(entry.Kind == MenuEntry.EntryKind.Button)
						yield return new PortData
						{
							displayName = $"On '{entry.Name}'",
							displayType = typeof(StateTransition),
							identifier = $"{i}",
							acceptMultipleEdges = false,
						};
				}
			}
		}

		[CustomPortInput(nameof(input), typeof(float), allowCast = true)]
		public void GetInputs(List<SerializableEdge> inputEdges)
		{}

		[CustomPortOutput(nameof(output), typeof(float))]
		void PushOutputs(List<SerializableEdge> connectedEdges)
		{}
	}
}
