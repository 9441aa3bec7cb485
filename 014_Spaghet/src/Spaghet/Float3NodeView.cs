/*
 * Shows X, Y and Z float fields for a Float3Node's literal, seeded from its current value. Each
 * field's change handler records a complete undo step on the graph and then writes only its own
 * component back to the node.
 */
using System;
using GraphProcessor;
using UnityEditor.Experimental.GraphView;
using UnityEditor.UIElements;
using UnityEngine;

namespace Spaghet
{
    [NodeCustomEditor(typeof(Float3Node))]
    public class Float3NodeView : RealtimeNodeView
    {
        private Float3Node _node => (Float3Node) nodeTarget;

        public override void Enable()
        {
            // The fields start from the node's stored literal, so reopening the graph shows the
            // saved values.
            var fx = new FloatField("X") {value = _node.literal.x};
            var fy = new FloatField("Y") {value = _node.literal.y};
            var fz = new FloatField("Z") {value = _node.literal.z};

            fx.RegisterValueChangedCallback(OnChangedX);
            fy.RegisterValueChangedCallback(OnChangedY);
            fz.RegisterValueChangedCallback(OnChangedZ);

            controlsContainer.Add(fx);
            controlsContainer.Add(fy);
            controlsContainer.Add(fz);
        }

        public override Port InstantiatePort(Orientation orientation, Direction direction,
            Port.Capacity capacity, Type type)
        {
            // Logs a message each time a port is created, then defers to the base implementation.
            Debug.Log("Allo!");
            return base.InstantiatePort(orientation, direction, capacity, type);
        }

        /// <summary>
        /// These handlers record undo and write the new value back to the node.
        /// </summary>
        private void OnChangedX(UnityEngine.UIElements.ChangeEvent<float> v)
        {
            // The undo step is recorded before the write, so undoing restores the value the field
            // had before this edit.
            owner.RegisterCompleteObjectUndo("Updated RFloat3Node input");
            // Reads literal, changes one component and assigns the whole value back; if literal is
            // a value type, changing the read copy alone would not reach the node.
            var literal = _node.literal;
            literal.x = v.newValue;
            _node.literal = literal;
        }

        private void OnChangedY(UnityEngine.UIElements.ChangeEvent<float> v)
        {
            owner.RegisterCompleteObjectUndo("Updated RFloat3Node input");
            var literal = _node.literal;
            literal.y = v.newValue;
            _node.literal = literal;
        }

        private void OnChangedZ(UnityEngine.UIElements.ChangeEvent<float> v)
        {
            owner.RegisterCompleteObjectUndo("Updated RFloat3Node input");
            var literal = _node.literal;
            literal.z = v.newValue;
            _node.literal = literal;
        }
    }
}
