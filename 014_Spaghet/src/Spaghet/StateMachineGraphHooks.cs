using GraphProcessor;
using UnityEditor;
using UnityEditor.Experimental.GraphView;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Spaghet
{

  public class StateMachineGraphAssetHooks
  {
    //This is how to execute an action after asset was created
    //also known as a callback for the asset right clicking menu like you see "Create/..."
    [MenuItem("Assets/Create/StateMachineScript", false, 10)]
    public static void CreateStateMachineGraph()
    {
      var graph = ScriptableObject.CreateInstance<StateMachineGraph>();
      ProjectWindowUtil.CreateAsset(graph, "StateMachineScript.asset");
    }
  }

  /// <summary>
  /// Inspector for state-machine assets, including subclasses, with a button that opens the graph
  /// editor window on this asset.
  /// </summary>
  [CustomEditor(typeof(StateMachineGraph), true)]
  public class StateMachineAssetInspector : GraphInspector
  {
    protected override void CreateInspector()
    {
      var visualElement = root;

      // This is how you can create a VisualElement for your inspector
      visualElement.Add(new Button(() => EditorWindow.GetWindow<StateMachineGraphWindow>().InitializeGraph(target as StateMachineGraph))
      {
        text = "Open graph",
      });
    }
  }

  /// <summary>
  /// Dropping an edge on empty canvas removes it instead of offering to create a node there.
  /// </summary>
  public class StateMachineEdgeConnectionListener : BaseEdgeConnectorListener
  {
    public StateMachineEdgeConnectionListener(StateMachineGraphView graphView)
      : base(graphView) { }

    // Disconnect edges on outside drop
    public override void OnDropOutsidePort(Edge edge, Vector2 position)
    {
      graphView.Disconnect(edge as EdgeView);
    }
  }

  public class StateMachineGraphView : BaseGraphView
  {
    public StateMachineGraphView(EditorWindow window)
      : base(window) { }

    /// <summary>
    /// Node-creation entries are added ahead of the base menu items and limited to StateMachineNode
    /// subclasses.
    /// </summary>
    public override void BuildContextualMenu(ContextualMenuPopulateEvent evt)
    {
      evt.menu.AppendSeparator();

      foreach (var nodeMenuItem in NodeProvider.GetNodeMenuEntries())
      {
        if (nodeMenuItem.Value.IsSubclassOf(typeof(StateMachineNode)))
        {
          // The mouse position is converted into the content container's space so the node appears
          // under the cursor whatever the pan or zoom.
          Vector2 nodePosition = (evt.currentTarget as VisualElement).ChangeCoordinatesTo(
            contentViewContainer,
            evt.localMousePosition
          );
          // Capture of the loop variable is per iteration in C# foreach, so each action creates
          // its own node type.
          evt.menu.AppendAction(
            "Create/" + nodeMenuItem.Key,
            (e) => CreateNodeOfType(nodeMenuItem.Value, nodePosition),
            DropdownMenuAction.AlwaysEnabled
          );
        }
      }

      base.BuildContextualMenu(evt);
    }

    protected override BaseEdgeConnectorListener CreateEdgeConnectorListener() =>
      new StateMachineEdgeConnectionListener(this);

    void CreateNodeOfType(System.Type type, Vector2 position)
    {
      // Register new node of correct type
      RegisterCompleteObjectUndo($"Added {type} node");
      var newNode = BaseNode.CreateFromType(type, position);
      AddNode(newNode);
    }

    // Filter create node menu entries to only include nodes that inherit from
    // our StateMachineNode type
    public override System.Collections.Generic.IEnumerable<
      System.Collections.Generic.KeyValuePair<string, System.Type>
    > FilterCreateNodeMenuEntries()
    {
      foreach (var nodeMenuItem in NodeProvider.GetNodeMenuEntries())
      {
        if (nodeMenuItem.Value.IsSubclassOf(typeof(StateMachineNode)))
        {
          yield return nodeMenuItem;
        }
      }
    }
  }

  public class StateMachineGraphWindow : BaseGraphWindow
  {
    StateMachineGraphProcessor _processor;

    // Show the graph in our view with our toolbar, and make the processor ProcessGraph runs
    protected override void InitializeWindow(BaseGraph graph)
    {
      if (graphView == null)
      {
        graphView = new StateMachineGraphView(this);
        graphView.Add(new StateMachineToolbarView(this, graphView));
        rootView.Add(graphView);
      }
      _processor = new StateMachineGraphProcessor((StateMachineGraph)graph);
    }

    // This is how to run your graph from a button from the window
    public void ProcessGraph()
    {
      _processor.Run();
    }
  }

  // Define your custom toolbar and a simple onclick callback that could run the graph, save it, export it whatever...
  public class StateMachineToolbarView : ToolbarView
  {
    StateMachineGraphWindow _window;

    public StateMachineToolbarView(StateMachineGraphWindow window, BaseGraphView graphView)
      : base(graphView)
    {
      _window = window;
    }

    protected override void AddButtons()
    {
      AddButton("Hello !", () => _window.ProcessGraph(), false);
      base.AddButtons();
    }
  }
}
