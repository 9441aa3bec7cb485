// Stand-in for GraphProcessor.BaseGraphView (GraphProcessor plug-in, editor side): shows a graph as node and edge views; nodes added and edges connected or disconnected through it change the graph asset; its right-click menu creates nodes and saves the graph.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEditor;
using UnityEditor.Experimental.GraphView;
using UnityEngine;
using UnityEngine.UIElements;

namespace GraphProcessor
{
    public class BaseGraphView : GraphView
    {
        public BaseGraph graph;

        public readonly EditorWindow window;

        public BaseEdgeConnectorListener connectorListener;

        public readonly List<BaseNodeView> nodeViews = new List<BaseNodeView>();
        public readonly List<EdgeView> edgeViews = new List<EdgeView>();

        public BaseGraphView(EditorWindow window)
        {
            this.window = window;
        }

        /// <summary>Shows the graph: a view for each node (the [NodeCustomEditor] one for its type, else BaseNodeView) and for each edge.</summary>
        public void Initialize(BaseGraph graph)
        {
            foreach (var view in nodeViews)
                RemoveElement(view);
            foreach (var view in edgeViews)
                RemoveElement(view);
            nodeViews.Clear();
            edgeViews.Clear();

            this.graph = graph;
            connectorListener = CreateEdgeConnectorListener();
            foreach (var node in graph.nodes)
                AddNodeView(node);
            foreach (var edge in graph.edges)
                AddEdgeView(edge);
        }

        protected virtual BaseEdgeConnectorListener CreateEdgeConnectorListener() => new BaseEdgeConnectorListener(this);

        /// <summary>
        /// The right-click menu: Create Node with the entries FilterCreateNodeMenuEntries offers, each by its menu path
        /// (the plug-in's node search, as items), making the node at the click point; and Save Asset.
        /// </summary>
        public override void BuildContextualMenu(ContextualMenuPopulateEvent evt)
        {
            base.BuildContextualMenu(evt);
            Vector2 position = (evt.currentTarget as VisualElement).ChangeCoordinatesTo(contentViewContainer, evt.localMousePosition);
            foreach (var entry in FilterCreateNodeMenuEntries())
                evt.menu.AppendAction("Create Node/" + entry.Key, a =>
                {
                    RegisterCompleteObjectUndo("Added " + entry.Value);
                    AddNode(BaseNode.CreateFromType(entry.Value, position));
                }, DropdownMenuAction.AlwaysEnabled);
            evt.menu.AppendAction("Save Asset", a =>
            {
                EditorUtility.SetDirty(graph);
                AssetDatabase.SaveAssets();
            }, DropdownMenuAction.AlwaysEnabled);
        }

        public virtual IEnumerable<KeyValuePair<string, Type>> FilterCreateNodeMenuEntries() => NodeProvider.GetNodeMenuEntries();

        public void RegisterCompleteObjectUndo(string name) => Undo.RegisterCompleteObjectUndo(graph, name);

        public BaseNodeView AddNode(BaseNode node)
        {
            graph.AddNode(node);
            return AddNodeView(node);
        }

        public BaseNodeView AddNodeView(BaseNode node)
        {
            var viewType = NodeProvider.GetNodeViewTypeFromType(node.GetType()) ?? typeof(BaseNodeView);
            var view = (BaseNodeView)Activator.CreateInstance(viewType);
            nodeViews.Add(view);
            AddElement(view);
            view.Initialize(this, node);
            return view;
        }

        public bool Connect(EdgeView edge) => edge != null && Connect(edge.input as PortView, edge.output as PortView) != null;

        /// <summary>Connects the two ports in the graph and shows the edge; edges the graph dropped to make room go from the view.</summary>
        public EdgeView Connect(PortView inputPortView, PortView outputPortView)
        {
            if (inputPortView == null || outputPortView == null)
                return null;
            var edge = graph.Connect(inputPortView.nodePort, outputPortView.nodePort);
            RemoveEdgeViewsNotInGraph();
            return AddEdgeView(edge);
        }

        public void Disconnect(EdgeView edge, bool refreshPorts = true)
        {
            if (edge == null)
                return;
            if (edge.serializedEdge != null)
                graph.Disconnect(edge.serializedEdge);
            RemoveEdgeView(edge);
            if (refreshPorts)
            {
                (edge.input as PortView)?.owner.ForceUpdatePorts();
                (edge.output as PortView)?.owner.ForceUpdatePorts();
            }
        }

        internal void RemoveEdgeViewsNotInGraph()
        {
            foreach (var view in edgeViews.Where(v => !graph.edges.Contains(v.serializedEdge)).ToList())
                RemoveEdgeView(view);
        }

        EdgeView AddEdgeView(SerializableEdge edge)
        {
            var input = nodeViews.FirstOrDefault(v => v.nodeTarget == edge.inputNode)?.GetPortView(edge.inputPort);
            var output = nodeViews.FirstOrDefault(v => v.nodeTarget == edge.outputNode)?.GetPortView(edge.outputPort);
            if (input == null || output == null)
                return null;
            var view = new EdgeView { serializedEdge = edge, input = input, output = output };
            input.Connect(view);
            output.Connect(view);
            edgeViews.Add(view);
            AddElement(view);
            return view;
        }

        void RemoveEdgeView(EdgeView view)
        {
            view.input?.Disconnect(view);
            view.output?.Disconnect(view);
            edgeViews.Remove(view);
            RemoveElement(view);
        }
    }
}
