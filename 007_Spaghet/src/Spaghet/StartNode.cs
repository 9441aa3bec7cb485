/*
 * A menu-creatable node marking where the machine begins, with one single-edge output toward the
 * first state.
 */
using System;
using GraphProcessor;
using UnityEngine;

namespace Spaghet
{
    [Serializable, NodeMenuItem("Start")]
    public class StartNode : StateMachineNode
    {
         [Output(name = "On Start", allowMultiple = false)] public StateTransition output;

        public override string name => "Starting State";
    }
}
