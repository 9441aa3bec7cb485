// Stand-in for GraphProcessor.BaseGraphWindow (GraphProcessor plug-in, editor side): a window showing one graph in a graph view; InitializeGraph gives it the graph.
using UnityEditor;
using UnityEngine.UIElements;

namespace GraphProcessor
{
    public class BaseGraphWindow : EditorWindow
    {
        protected BaseGraph graph;

        public BaseGraphView graphView;

        protected VisualElement rootView => rootVisualElement;

        public void InitializeGraph(BaseGraph graph)
        {
            this.graph = graph;
            InitializeWindow(graph);
            graphView.Initialize(graph);
        }

        /// <summary>Makes the graph view the window shows; a window that makes none gets a plain BaseGraphView.</summary>
        protected virtual void InitializeWindow(BaseGraph graph)
        {
            if (graphView != null)
                return;
            graphView = new BaseGraphView(this);
            rootView.Add(graphView);
        }
    }
}
