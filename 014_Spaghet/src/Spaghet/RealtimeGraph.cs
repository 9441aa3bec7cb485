/*
 * Wires RealtimeGraph assets into the editor. A project menu item creates a new asset, its
 * inspector offers a button that opens it in the graph window, and the graph view drops an edge
 * released away from any port. The view also narrows the create-node menu to RealtimeNode types.
 */
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using UnityEditor.Experimental.GraphView;
using UnityEngine.UIElements;
using GraphProcessor;
using Status = UnityEngine.UIElements.DropdownMenuAction.Status;

namespace Spaghet
{
    public class RealtimeGraphAssetHooks
    {
        [MenuItem("Assets/Create/RealtimeScript", false, 10)]
        public static void CreateRealtimeGraph()
        {
            var graph = ScriptableObject.CreateInstance<RealtimeGraph>();
            // Creates the asset in the selected project folder under the default name, which the
            // user can rename.
            ProjectWindowUtil.CreateAsset(graph, "RealtimeScript.asset");
        }
    }

    [CustomEditor(typeof(RealtimeGraph), true)]
    public class RealtimeAssetInspector : GraphInspector
    {
        protected override void CreateInspector()
        {
            // GetWindow reuses an open RealtimeGraphWindow if one exists, so this button loads the
            // graph into that window.
            root.Add(new Button(() => EditorWindow.GetWindow<RealtimeGraphWindow>().InitializeGraph(target as RealtimeGraph))
            {
                text = "Open graph"
            });
        }
    }

    public class RealtimeEdgeConnectionListener : BaseEdgeConnectorListener
    {
        public RealtimeEdgeConnectionListener(RealtimeGraphView graphView) : base(graphView) { }

        public override void OnDropOutsidePort(Edge edge, Vector2 position)
        {
            // An edge dropped on empty canvas is disconnected, with the second argument passed as
            // true.
            graphView.Disconnect(edge as EdgeView, true);
        }
    }

    public class RealtimeGraphView : BaseGraphView
    {
        public RealtimeGraphView(EditorWindow window) : base(window)
        {
        }

        protected override BaseEdgeConnectorListener CreateEdgeConnectorListener()
            => new RealtimeEdgeConnectionListener(this);

        public override IEnumerable<KeyValuePair<string, Type>> FilterCreateNodeMenuEntries()
        {
            foreach (var nodeMenuItem in NodeProvider.GetNodeMenuEntries())
            {
                // IsSubclassOf is false for RealtimeNode itself, so only derived node types appear
                // in the menu.
                if (nodeMenuItem.Value.IsSubclassOf(typeof(RealtimeNode)))
                {
                    yield return nodeMenuItem;
                }
            }
        }
    }
}
