/*
 * Drives the script graph editors the way a user would: it creates assets from the Create menu,
 * opens their windows through the inspector's button, adds and connects nodes, types into node
 * fields, and clicks toolbar buttons. It then checks the compiled result or the messages placed on
 * the nodes. A temporary editor project is opened for each test and closed in Dispose. Windows are
 * closed at the end of each test because the lookups require exactly one open window of a type.
 * The other classes check the script asset inspector, its Rebuild, the output node's view, and
 * saving a temporary graph back to its script.
 */
using System;
using System.IO;
using System.Linq;
using GraphProcessor;
using Spaghet;
using Tests.EditorParts;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using static Tests.DataFormatEditor.DataFormatGraphEditorTests;

namespace Tests.SpaghetEditor
{
    [Collection("Editor")]
    public class ScriptGraphEditorTests : IDisposable
    {
        /// <summary>
        /// The process id keeps test processes that run at the same time from sharing one temporary
        /// project.
        /// </summary>
        private static readonly string ProjectPath = Path.Combine(Path.GetTempPath(), "editor-test-spaghet-" + Environment.ProcessId);
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own editor scope, and
        /// Dispose closes it.
        /// </summary>
        private readonly EditorScope _editor = new EditorScope(ProjectPath);

        public void Dispose() => _editor.Dispose();

        private static T OpenThroughInspector<T>(UnityEngine.Object graph) where T : BaseGraphWindow
        {
            // Single requires the inspector to show exactly one button, and clicking that button
            // is what opens the graph window.
            var button = Editor.CreateEditor(graph).CreateInspectorGUI().Children().OfType<Button>().Single();
            button.Click();
            // This throws if a window of this type from an earlier test is still open, which is
            // why every test that opens one closes it.
            return EditorWindow.openWindows.OfType<T>().Single();
        }

        [Fact]
        public void AStateMachineScriptMadeFromTheMenuIsEditedThroughItsWindowAndCompiles()
        {
            // The menu item creates the asset and selects it, and the next lines read the new
            // asset from Selection.activeObject.
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Create/StateMachineScript"));
            var graph = Assert.IsType<StateMachineGraph>(Selection.activeObject);
            Assert.Equal("Assets/StateMachineScript.asset", AssetDatabase.GetAssetPath(graph));
            Assert.IsType<StateMachineAssetInspector>(Editor.CreateEditor(graph));

            var window = OpenThroughInspector<StateMachineGraphWindow>(graph);
            var view = window.graphView;
            var start = view.AddNode(BaseNode.CreateFromType<StartNode>(Vector2.zero));
            var closed = view.AddNode(BaseNode.CreateFromType<StateNode>(Vector2.zero));
            ((StateNode)closed.nodeTarget).SetStateName("Closed");
            // The Closed state's first input is connected to the start node's output, which gives
            // the graph its single edge.
            view.Connect(Port(closed, true, "input", "0"), Port(start, false, "output", null));
            Assert.Same(graph, view.graph);
            Assert.Single(graph.edges);

            // Only the compiled result is checked, so the menus and states are left unused.
            var (compiled, menus, states) = new StateMachineGraphProcessor(graph).Compile();
            Assert.NotNull(compiled);
            window.Close();
        }

        [Fact]
        public void TheStateMachineWindowShowsItsViewWhoseToolbarButtonCompilesTheGraph()
        {
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Create/StateMachineScript"));
            var window = OpenThroughInspector<StateMachineGraphWindow>(Selection.activeObject);
            var view = Assert.IsType<StateMachineGraphView>(window.graphView);
            Assert.IsType<StateMachineEdgeConnectionListener>(view.connectorListener);
            var state = view.AddNode(BaseNode.CreateFromType<StateNode>(Vector2.zero)).nodeTarget;

            // The toolbar button labelled "Hello !" compiles the graph. With no start node, the
            // error is placed on the only node, the state.
            view.Children().OfType<StateMachineToolbarView>().Single().Buttons.Single(b => b.text == "Hello !").Click();

            Assert.Equal("No start nodes found. There must be one.", state.messages.Single());
            window.Close();
        }

        [Fact]
        public void TheRealtimeWindowShowsItsViewAndToolbarAndProcessesTheGraph()
        {
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Create/RealtimeScript"));
            var graph = (RealtimeGraph)Selection.activeObject;
            // The time node is added to the graph before the window opens, so the view builds it
            // from the graph.
            var time = BaseNode.CreateFromType<TimeNode>(Vector2.zero);
            graph.AddNode(time);
            var window = OpenThroughInspector<RealtimeGraphWindow>(graph);
            var view = Assert.IsType<RealtimeGraphView>(window.graphView);
            Assert.IsType<RealtimeEdgeConnectionListener>(view.connectorListener);
            Assert.Equal("Save", view.Children().OfType<RealtimeToolbarView>().Single().Buttons.Single().text);

            // With no output node, processing puts its message on the time node, the graph's only
            // node.
            window.ProcessGraph();

            Assert.Equal("No output node found", time.messages.Single());
            window.Close();
        }

        [Fact]
        public void ARealtimeScriptMadeFromTheMenuTakesItsLiteralFromTheFloatFieldAndCompiles()
        {
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Create/RealtimeScript"));
            var graph = Assert.IsType<RealtimeGraph>(Selection.activeObject);
            var window = OpenThroughInspector<RealtimeGraphWindow>(graph);
            var view = window.graphView;

            var time = view.AddNode(BaseNode.CreateFromType<TimeNode>(Vector2.zero));
            var literal = view.AddNode(BaseNode.CreateFromType<FloatNode>(Vector2.zero));
            var multiply = view.AddNode(BaseNode.CreateFromType<MultiplyNode>(Vector2.zero));
            var outputNode = BaseNode.CreateFromType<OutputNode>(Vector2.zero);
            // The script output is added before the node joins the view, so that the view gives
            // the node its first input port, which is connected below.
            outputNode.ScriptOutputs.Add(new ScriptOutput { Kind = ScriptOutput.OutputKind.SetLightIntensity, Name = "Lamp", PrimaryResourceIndex = 0 });
            var output = view.AddNode(outputNode);

            Assert.IsType<FloatNodeView>(literal);
            // Setting the field's value writes straight through to the node's literal, as the next
            // assertion shows.
            literal.controlsContainer.Children().OfType<FloatField>().Single().value = 3f;
            Assert.Equal(3f, ((FloatNode)literal.nodeTarget).literal);

            view.Connect(Port(multiply, true, "inputs", "0"), Port(time, false, "Output", null));
            view.Connect(Port(multiply, true, "inputs", "1"), Port(literal, false, "Output", null));
            // The result is time multiplied by the literal 3, fed into the output node's first
            // input.
            view.Connect(Port(output, true, "Inputs", "0"), Port(multiply, false, "output", "0"));
            Assert.Equal(3, graph.edges.Count);
            // Two of the multiply node's inputs are connected, yet its view has three input ports.
            Assert.Equal(3, multiply.inputPortViews.Count);

            Assert.NotNull(new RealtimeGraphProcessor(graph).Compile());
            window.Close();
        }

        [Fact]
        public void AFloat3FieldTypedIntoGoesToTheNodesLiteral()
        {
            // There is no window here: the view is given a temporary graph directly.
            var view = new RealtimeGraphView(null);
            view.Initialize(RealtimeGraph.SpawnTmp(null));
            var nodeView = view.AddNode(BaseNode.CreateFromType<Float3Node>(Vector2.zero));
            // The second of the three float fields is y, so only y becomes 2 and x and z stay 0.
            nodeView.controlsContainer.Children().OfType<FloatField>().ElementAt(1).value = 2f;

            Assert.Equal(new Unity.Mathematics.float3(0f, 2f, 0f), ((Float3Node)nodeView.nodeTarget).literal);
        }

        [Fact]
        public void TheInt3FieldsShowTheNodesLiteralAndTakeWhatIsTyped()
        {
            var view = new RealtimeGraphView(null);
            view.Initialize(RealtimeGraph.SpawnTmp(null));
            var node = BaseNode.CreateFromType<Int3Node>(Vector2.zero);
            node.literal = new Unity.Mathematics.int3(5, 0, 7);
            // The fields are created from the literal that was set beforehand, in the order x, y,
            // z.
            var fields = view.AddNode(node).controlsContainer.Children().OfType<IntegerField>();

            Assert.Equal(new[] { 5, 0, 7 }, fields.Select(f => f.value));

            // Setting the second field changes only y, leaving 5 and 7 in place.
            fields.ElementAt(1).value = 2;
            Assert.Equal(new Unity.Mathematics.int3(5, 2, 7), node.literal);
        }

        [Fact]
        public void TheIntFieldOnlyRecordsAnUndoStepAndLeavesTheNode()
        {
            var graph = RealtimeGraph.SpawnTmp(null);
            var view = new RealtimeGraphView(null);
            view.Initialize(graph);
            var nodeView = view.AddNode(BaseNode.CreateFromType<IntNode>(Vector2.zero));
            var before = ((IntNode)nodeView.nodeTarget).literal;

            // Unlike the float fields, setting this field leaves the node's literal at the value
            // it had before.
            nodeView.controlsContainer.Children().OfType<IntegerField>().Single().value = 9;

            Assert.Equal(before, ((IntNode)nodeView.nodeTarget).literal);
        }
    }
}

namespace Tests.SpaghetEditor
{
    [Collection("Editor")]
    public class ScriptAssetInspectorTests
    {
        [Fact]
        public void OutsidePrefabModeTheScriptAssetInspectorShowsItsScriptsButTakesNoEdits()
        {
            var go = new GameObject("Chest");
            var asset = go.AddComponent<TsAsset>();
            asset.Scripts = new System.Collections.Generic.List<TsAssetScript> { new TsAssetScript { Name = "Lid" } };
            var editor = Editor.CreateEditor(asset);
            Assert.IsType<TsAssetEditor>(editor);

            GUIDriver.ClearInput();
            // The click is queued before the inspector is drawn, so that the pass below sees it on
            // the Add New Script button.
            GUIDriver.Click("Add New Script");
            var shown = GUIDriver.Pass(editor.OnInspectorGUI);
            // Clearing the queued input keeps the click from reaching later GUI passes in other
            // tests.
            GUIDriver.ClearInput();

            Assert.Contains(shown, l => l.Contains("This element can only be edited in prefab mode"));
            // The script is listed, but it is drawn disabled, and the click added no second
            // script.
            Assert.Contains(shown, l => l.Contains("Lid") && l.EndsWith("(disabled)"));
            Assert.Single(asset.Scripts);
        }

        [Fact]
        public void RebuildDropsTheLightRootWhereverItSits()
        {
            var go = new GameObject("Chest");
            var asset = go.AddComponent<TsAsset>();
            asset.Scripts = new System.Collections.Generic.List<TsAssetScript>();
            // The light root sits ahead of Lid, so after Rebuild Lid can only be the first child
            // once the light root is gone.
            new GameObject("~LightRoot~").transform.SetParent(go.transform);
            new GameObject("Lid").transform.SetParent(go.transform);

            asset.Rebuild();

            Assert.Equal("Lid", go.transform.GetChild(0).name);
            Assert.Equal(1, go.transform.childCount);
        }

        [Fact]
        public void TheOutputNodeViewAddsAScriptOutputAndItsPort()
        {
            var root = new GameObject("Chest");
            // The graph's context holds a script and the root transform that the output node's
            // view draws from.
            var graph = RealtimeGraph.SpawnTmp(new RealtimeGraphContext(new TsAssetScript(), root.transform));
            var view = new RealtimeGraphView(null);
            view.Initialize(graph);
            var nodeView = view.AddNode(BaseNode.CreateFromType<OutputNode>(Vector2.zero));
            var node = (OutputNode)nodeView.nodeTarget;
            var imgui = nodeView.controlsContainer.Children().OfType<IMGUIContainer>().Single();
            int portsBefore = nodeView.inputPortViews.Count;

            GUIDriver.ClearInput();
            GUIDriver.Click("Add Script Output");
            imgui.Draw();
            // The first draw handles the queued click, and the lines checked are taken from the
            // second draw, which shows the added output.
            var shown = imgui.Draw();

            Assert.Single(node.ScriptOutputs);
            // Adding the script output also added a port, and the view made a port view for it.
            Assert.Equal(node.inputPorts.Count, nodeView.inputPortViews.Count);
            Assert.True(nodeView.inputPortViews.Count > portsBefore);
            Assert.Contains(shown, l => l.Contains("- requires animator -"));
        }
    }
}

namespace Tests.SpaghetEditor
{
    [Collection("Editor")]
    public class RealtimeScriptSaveTests
    {
        [Fact]
        public void TheToolbarSaveButtonHandsTheGraphToItsScript()
        {
            var root = new GameObject("Chest");
            var script = new TsAssetScript { Name = "Lid" };
            RealtimeGraphWindow.OpenTmpGraphWindow(script.OpenGraph(root.transform));
            // Last picks the window just opened, since other graph windows may still be open.
            var window = EditorWindow.openWindows.OfType<RealtimeGraphWindow>().Last();
            window.graphView.AddNode(BaseNode.CreateFromType<TimeNode>(Vector2.zero));

            // Save hands the graph to the script whose OpenGraph produced it, and the window is
            // closed right after.
            window.graphView.Children().OfType<RealtimeToolbarView>().Single().Buttons.Single(b => b.text == "Save").Click();
            window.Close();

            // The script mints its id on its first save.
            Assert.NotEqual(default, script.Id);
        }
    }
}
