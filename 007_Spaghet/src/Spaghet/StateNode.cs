/*
 * A graph node for one state, holding a hidden serialized name and Menu. It exposes one input that
 * accepts any number of incoming transitions. It creates one output port for each Button entry in
 * its menu, and each of those ports takes a single edge that the processor reads as the transition
 * for that button.
 */
using System;
using System.Collections.Generic;
using GraphProcessor;
using Spaghet.Runtime;
using UnityEngine;
using BrDataFormat;

namespace Spaghet
{
    [Serializable, NodeMenuItem("State")]
    public class StateNode : StateMachineNode
    {
        [Input] public StateTransition input;
        [Output] public StateTransition output;
        
        [SerializeField, HideInInspector]
        private string _stateName;

        [SerializeField, HideInInspector]
        private Menu    _menu;

        public override string name    => $"State[{_stateName}]";
        public string StateName => _stateName;
        /// <summary>
        /// Creates and stores a Menu on first access, so this never returns null.
        /// GetPortsForOutputs reads _menu directly and yields no ports until something has touched
        /// Menu.
        /// </summary>
        public Menu Menu        => _menu ?? (_menu = new Menu());

        public void SetStateName(string name) => _stateName = name;

        protected override void Process()
        {
            output = null;
        }

        [CustomPortBehavior(nameof(input))]
        IEnumerable<PortData> GetPortsForInputs(List<SerializableEdge> edges)
        {
            // The single input port, with identifier "0", accepts many edges so that several
            // states can lead into this one.
            yield return new PortData()
            {
                displayName          = "In",
                displayType          = typeof(StateTransition),
                identifier           = "0",
                acceptMultipleEdges = true
            };
        }

        [CustomPortBehavior(nameof(output))]
        IEnumerable<PortData> GetPortsForOutputs(List<SerializableEdge> edges)
        {
            if (_menu != null)
            {
                var entries = _menu.Entries;
                var len     = entries.Count;
                // A port's identifier is the entry's index in the full entry list, and non-button
                // entries are skipped. For example, entries [Button, other, Button] give ports "0"
                // and "2".
                for (var i = 0; i < len; i++)
                {
                    var entry = entries[ i ];
                    switch (entry.Kind)
                    {
                        case MenuEntry.EntryKind.Button:
                        {
                            // One edge per port matches Compile, which reads only the first edge
                            // of each output port.
                            yield return new PortData()
                            {
                                displayName          = $"On '{entry.Name}'",
                                displayType          = typeof(StateTransition),
                                identifier           = $"{i}",
                                acceptMultipleEdges = false
                            };
                            break;
                        }
                    }
                }
            }
        }

        [CustomPortInput(nameof(input), typeof(float), allowCast = true)]
        public void GetInputs(List<SerializableEdge> inputEdges)
        {
            
        }


        [CustomPortOutput(nameof(output), typeof(float))]
        void PushOutputs(List<SerializableEdge> connectedEdges)
        {
            
        }
    }
}
