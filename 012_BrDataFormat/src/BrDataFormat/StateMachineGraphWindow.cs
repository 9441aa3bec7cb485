using GraphProcessor;

namespace BrDataFormat
{
    public class StateMachineGraphWindow : BaseGraphWindow
    {
        DataFormatGraphProcessor _processor;

        /// <summary>
        /// Shows the graph in the state machine view with its toolbar, and makes the processor
        /// that ProcessGraph runs over it.
        /// </summary>
        protected override void InitializeWindow(BaseGraph graph)
        {
            if (graphView == null)
            {
                graphView = new StateMachineGraphView(this);
                graphView.Add(new StateMachineToolbarView(this, graphView));
                rootView.Add(graphView);
            }
            _processor = new DataFormatGraphProcessor((DataFormatGraph) graph);
        }

        /// <summary>
        /// Runs the graph processor; the toolbar button calls this.
        /// </summary>
        public void ProcessGraph()
        {
            _processor.Run();
        }
    }
}
