/*
 * Shows one integer field for an IntToInt3Node, starting at zero, whose change handler records an
 * undo step on the graph.
 */
using GraphProcessor;
using UnityEditor.UIElements;

namespace Spaghet
{
    [NodeCustomEditor(typeof(IntToInt3Node))]
    public class IntToInt3NodeView : RealtimeNodeView
    {
        private IntToInt3Node _node => (IntToInt3Node) nodeTarget;

        public override void Enable()
        {
            // The field starts at 0 and does not read any value from the node.
            var if1 = new IntegerField() {value = 0};

            if1.RegisterValueChangedCallback(OnValueChanged);

            controlsContainer.Add(if1);
        }

        private void OnValueChanged(UnityEngine.UIElements.ChangeEvent<int> v)
        {
            owner.RegisterCompleteObjectUndo("Updated intNode input");
        }
    }
}
