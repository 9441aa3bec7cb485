/*
 * Shows one float field for a FloatNode, seeded from its literal, and writes each edit back to the
 * node after recording an undo step.
 */
using GraphProcessor;
using UnityEditor.UIElements;
using UnityEngine;

namespace Spaghet
{
    [NodeCustomEditor(typeof(FloatNode))]
    public class FloatNodeView : RealtimeNodeView
    {
        private FloatNode _node => (FloatNode) nodeTarget;

        public override void Enable()
        {
            var f1 = new FloatField {value = _node.literal};
            f1.RegisterValueChangedCallback(OnValueChanged);

            controlsContainer.Add(f1);
        }

        private void OnValueChanged(UnityEngine.UIElements.ChangeEvent<float> v)
        {
            // Recording undo first lets an undo return the node to its previous literal.
            owner.RegisterCompleteObjectUndo("Updated floatNode input");
            _node.literal = v.newValue;
        }
    }
}
