/*
 * Graph view that limits node creation to subclasses of StateMachineNode, both in its right-click
 * menu and in the library's create-node menu. It installs the edge listener that disconnects edges
 * released off a port, and records an undo step for each node it adds.
 */
using System;
using System.Collections.Generic;
using GraphProcessor;
using UnityEditor;
using UnityEditor.Experimental.GraphView;
using UnityEngine;
using UnityEngine.UIElements;
using Edge = UnityEditor.Experimental.GraphView.Edge;

namespace BrDataFormat
{
    public class StateMachineGraphView : BaseGraphView
    {
        public StateMachineGraphView(EditorWindow window) : base(window)
        {
        }

        public override void BuildContextualMenu(ContextualMenuPopulateEvent evt)
        {
            evt.menu.AppendSeparator();
            foreach (var nodeMenuItem in NodeProvider.GetNodeMenuEntries())
            {
                // IsSubclassOf is false for StateMachineNode itself, so only derived types get an
                // entry.
                if (!nodeMenuItem.Value.IsSubclassOf(typeof(StateMachineNode)))
                    continue;

                // The click point is converted from the clicked element's local space into
                // contentViewContainer space, so the node lands under the cursor at any pan or
                // zoom.
                var nodePosition = (evt.currentTarget as VisualElement).ChangeCoordinatesTo(contentViewContainer,
                    evt.localMousePosition);

                evt.menu.AppendAction("Create/" + nodeMenuItem.Key, a => { CreateNodeOfType(nodeMenuItem.Value, nodePosition); },
                    DropdownMenuAction.AlwaysEnabled);
            }

            base.BuildContextualMenu(evt);
        }

        protected override BaseEdgeConnectorListener CreateEdgeConnectorListener()
        {
            return new StateMachineEdgeConnectionListener(this);
        }

        private void CreateNodeOfType(Type type, Vector2 position)
        {
            // The undo snapshot is taken before AddNode, so undoing restores the graph without the
            // new node.
            RegisterCompleteObjectUndo($"Added {type} node");
            AddNode(BaseNode.CreateFromType(type, position));
        }

        /// <summary>
        /// Applies the same StateMachineNode subclass filter as the context menu, so both creation
        /// paths offer the same node types.
        /// </summary>
        public override IEnumerable<KeyValuePair<string, System.Type>>
            FilterCreateNodeMenuEntries()
        {
            foreach (var nodeMenuItem in NodeProvider.GetNodeMenuEntries())
                if (nodeMenuItem.Value.IsSubclassOf(typeof(StateMachineNode)))
                    yield return nodeMenuItem;
        }
    }
}
