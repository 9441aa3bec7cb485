/*
 * Checks the editor side of data format graphs: the create menu item, the asset inspector whose
 * single button opens the graph window, and the state machine graph view inside it. Every test
 * gets an EditorScope on one project folder kept for this process. Nodes are added through the
 * view, and edges are made with Port, which picks a port view by field name and identifier. Each
 * test then checks that the change reached the graph data, not only the view. Port is also
 * imported by the script graph tests through `using static`.
 */
using System;
using System.IO;
using System.Linq;
using BrDataFormat;
using GraphProcessor;
using Tests.EditorParts;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Tests.DataFormatEditor
{
    [Collection("Editor")]
    public class DataFormatGraphEditorTests : IDisposable
    {
        /// <summary>
        /// Putting the process id in the folder name keeps two concurrent test runs from sharing
        /// one project.
        /// </summary>
        private static readonly string ProjectPath = Path.Combine(Path.GetTempPath(), "editor-test-data-format-" + Environment.ProcessId);
        private readonly EditorScope _editor = new EditorScope(ProjectPath);

        public void Dispose() => _editor.Dispose();

        internal static PortView Port(BaseNodeView view, bool input, string field, string id) =>
            (input ? view.inputPortViews : view.outputPortViews).Single(p => p.fieldName == field && p.portData.identifier == id);

        private static StateMachineGraphWindow OpenThroughInspector(DataFormatGraph graph)
        {
            var inspector = Editor.CreateEditor(graph);
            Assert.IsType<DataFormatAssetInspector>(inspector);
            // The inspector is built with UI Toolkit, and its only button is expected to open the
            // graph.
            var button = inspector.CreateInspectorGUI().Children().OfType<Button>().Single();
            Assert.Equal("Open graph", button.text);
            button.Click();
            // Single assumes only this window of its type is open, which holds because each test
            // closes its window before it ends.
            return EditorWindow.openWindows.OfType<StateMachineGraphWindow>().Single();
        }

        [Fact]
        public void TheCreateMenuItemMakesADataFormatAssetWhoseInspectorOpensItsGraphForEditing()
        {
            // ExecuteMenuItem returns true when the item exists and ran; the new asset is left as
            // the selection, which is how the test finds it.
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Create/BrDataFormat/Format"));
            var graph = Assert.IsType<DataFormatGraph>(Selection.activeObject);
            Assert.Equal("Assets/SomeData.asset", AssetDatabase.GetAssetPath(graph));

            var window = OpenThroughInspector(graph);
            Assert.Same(graph, window.graphView.graph);

            var start = window.graphView.AddNode(BaseNode.CreateFromType<StartNode>(Vector2.zero));
            var state = window.graphView.AddNode(BaseNode.CreateFromType<StateNode>(Vector2.zero));
            Assert.IsType<StateNodeView>(state);
            // Connect takes the input port first and the output port second.
            window.graphView.Connect(Port(state, true, "input", "0"), Port(start, false, "output", null));

            var edge = graph.edges.Single();
            Assert.Same(start.nodeTarget, edge.outputNode);
            Assert.Same(state.nodeTarget, edge.inputNode);
            Assert.Equal(2, graph.nodes.Count);
            window.Close();
        }

        [Fact]
        public void TheGraphWindowShowsTheStateMachineViewWhoseToolbarButtonRunsTheProcessor()
        {
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Create/BrDataFormat/Format"));
            var window = OpenThroughInspector((DataFormatGraph)Selection.activeObject);
            var view = Assert.IsType<StateMachineGraphView>(window.graphView);
            Assert.IsType<StateMachineEdgeConnectionListener>(view.connectorListener);
            // A state node is added so the processor has a node to run over.
            view.AddNode(BaseNode.CreateFromType<StateNode>(Vector2.zero));

            // The data-format processor computes nothing; its run must not throw.
            view.Children().OfType<StateMachineToolbarView>().Single().Buttons.Single(b => b.text == "Hello !").Click();
            window.Close();
        }

        [Fact]
        public void TheContextMenuOffersOnlyStateMachineNodesAndCreatesTheChosenOne()
        {
            var graph = ScriptableObject.CreateInstance<DataFormatGraph>();
            var view = new StateMachineGraphView(null);
            view.Initialize(graph);
            var menu = new DropdownMenu();
            // The menu is populated as if opened at (5, 7), and that point is where the chosen
            // node is placed.
            view.BuildContextualMenu(new ContextualMenuPopulateEvent(menu, view, new Vector2(5, 7)));

            var actions = menu.MenuItems().OfType<DropdownMenuAction>().ToList();
            Assert.Contains(actions, a => a.name == "Create/State");
            Assert.Contains(actions, a => a.name == "Create/Start");
            // Every creation entry must name a state or a start node, under "Create" or "Create
            // Node".
            Assert.All(actions.Where(a => a.name.StartsWith("Create")), a => Assert.Matches("^Create( Node)?/(State|Start)$", a.name));
            // The creation entries map names to node types, and each type must derive from
            // StateMachineNode.
            Assert.All(view.FilterCreateNodeMenuEntries(), e => Assert.True(e.Value.IsSubclassOf(typeof(StateMachineNode))));

            actions.Single(a => a.name == "Create/State").Execute();
            var node = Assert.IsType<StateNode>(graph.nodes.Single());
            Assert.Equal(new Vector2(5, 7), node.position);
        }

        [Fact]
        public void AnEdgeDroppedAwayFromAnyPortIsDisconnectedFromTheGraph()
        {
            var graph = ScriptableObject.CreateInstance<DataFormatGraph>();
            var view = new StateMachineGraphView(null);
            view.Initialize(graph);
            var start = view.AddNode(BaseNode.CreateFromType<StartNode>(Vector2.zero));
            var state = view.AddNode(BaseNode.CreateFromType<StateNode>(Vector2.zero));
            var edge = view.Connect(Port(state, true, "input", "0"), Port(start, false, "output", null));
            Assert.Single(graph.edges);

            // Dropping an edge away from any port removes it from the graph data and from the
            // view's edge list together.
            view.connectorListener.OnDropOutsidePort(edge, Vector2.zero);

            Assert.Empty(graph.edges);
            Assert.Empty(view.edgeViews);
        }

        [Fact]
        public void TheStateNodeViewWritesTheTypedNameAndNewMenuEntriesToTheNode()
        {
            var graph = ScriptableObject.CreateInstance<DataFormatGraph>();
            var view = new StateMachineGraphView(null);
            view.Initialize(graph);
            var nodeView = view.AddNode(BaseNode.CreateFromType<StateNode>(Vector2.zero));
            var node = (StateNode)nodeView.nodeTarget;
            // The node's controls are drawn by a single IMGUIContainer, and Draw runs its IMGUI
            // against the queued GUIDriver input.
            var imgui = nodeView.controlsContainer.Children().OfType<IMGUIContainer>().Single();

            // Input is cleared before queuing and again at the end so no queued value leaks into
            // another test.
            GUIDriver.ClearInput();
            GUIDriver.Set("TextField", "Closed");
            GUIDriver.Click("Add Menu Entry");
            imgui.Draw();

            Assert.Equal("Closed", node.StateName);
            // The view's title follows the node's name after the rename.
            Assert.Equal(node.name, nodeView.title);
            Assert.Single(node.Menu.Entries);
            // Each new menu entry adds an output port, and the view must hold one port view per
            // port.
            Assert.Equal(node.outputPorts.Count, nodeView.outputPortViews.Count);
            GUIDriver.ClearInput();
        }
    }
}
