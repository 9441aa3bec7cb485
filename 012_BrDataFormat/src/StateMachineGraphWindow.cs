using GraphProcessor;

namespace BrDataFormat
{
    public class StateMachineGraphWindow : BaseGraphWindow
    {
        DataFormatGraphProcessor _processor;

        /// <summary>
        /// Runs the graph processor; the toolbar button calls this.
        /// </summary>
        public void ProcessGraph()
        {
            _processor.Run();
        }
    }
}
