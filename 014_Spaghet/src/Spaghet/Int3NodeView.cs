using System;
using GraphProcessor;
using UnityEditor.Experimental.GraphView;
using UnityEditor.UIElements;
using UnityEngine;

namespace Spaghet
{
    [NodeCustomEditor(typeof(Int3Node))]
    public class Int3NodeView : RealtimeNodeView
    {
        private Int3Node _node => (Int3Node) nodeTarget;

        public override void Enable()
        {
            // The fields always start at zero, whatever the node holds.
            var x = new IntegerField("X"){value = 0 };
            var y = new IntegerField("Y"){value = 0 };
            var z = new IntegerField("Z"){value = 0 };
            
            x.RegisterValueChangedCallback(OnChangedX);
            y.RegisterValueChangedCallback(OnChangedY);
            z.RegisterValueChangedCallback(OnChangedZ);
            
            controlsContainer.Add(x);
            controlsContainer.Add(y);
            controlsContainer.Add(z);
        }

        public override Port InstantiatePort(Orientation orientation, Direction direction,
            Port.Capacity capacity, Type type)
        {
            Debug.Log("Allo!");
            return base.InstantiatePort(orientation, direction, capacity, type);
        }
        
        /// <summary>
        /// These handlers record undo only and don't write the new value back to the node.
        /// </summary>
        private void OnChangedX(UnityEngine.UIElements.ChangeEvent<int> v)
        {
            owner.RegisterCompleteObjectUndo("Updated int3Node input");
        }

        private void OnChangedY(UnityEngine.UIElements.ChangeEvent<int> v)
        {
            owner.RegisterCompleteObjectUndo("Updated int3Node input");
        }
        
        private void OnChangedZ(UnityEngine.UIElements.ChangeEvent<int> v)
        {
            owner.RegisterCompleteObjectUndo("Updated int3Node input");
        }
    }
}
