/*
 * Replaces the inspector for DataFormatGraph assets, and for their subclasses because the
 * attribute passes true, with one button. The button opens the state machine graph window and
 * loads the inspected graph into it.
 */
using UnityEditor;
using System;
using GraphProcessor;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace BrDataFormat
{
    [CustomEditor(typeof(DataFormatGraph), true)]
    public class DataFormatAssetInspector : GraphInspector
    {
        protected override void CreateInspector()
        {
            root.Add(new Button(() => EditorWindow.GetWindow<StateMachineGraphWindow>().InitializeGraph(target as DataFormatGraph))
            {
                text = "Open graph"
            });
        }
    }
}
