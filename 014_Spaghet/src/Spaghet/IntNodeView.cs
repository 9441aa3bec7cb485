/*
 * Shows one integer field for an IntNode, starting at zero, whose change handler records an undo
 * step on the graph.
 */
using GraphProcessor;
using UnityEditor.UIElements;
using UnityEngine;

namespace Spaghet
{
    [NodeCustomEditor(typeof(IntNode))]
    public class IntNodeView : RealtimeNodeView
    {
        private IntNode _node => (IntNode) nodeTarget;

        public override void Enable()
        {
            // The field starts at 0 and does not read any value from the node.
            var if1 = new IntegerField(){value = 0};

            if1.RegisterValueChangedCallback(OnValueChanged);

            controlsContainer.Add(if1);
        }

        private void OnValueChanged(UnityEngine.UIElements.ChangeEvent<int> v)
        {
            owner.RegisterCompleteObjectUndo("Updated intNode input");
        }
    }
}
