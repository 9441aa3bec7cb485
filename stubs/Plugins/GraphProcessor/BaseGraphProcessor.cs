// Stand-in for GraphProcessor.BaseGraphProcessor (GraphProcessor plug-in): holds the graph and asks the subclass for its compute order on creation.
namespace GraphProcessor
{
    public abstract class BaseGraphProcessor
    {
        protected BaseGraph graph;

        public BaseGraphProcessor(BaseGraph graph)
        {
            this.graph = graph;
            UpdateComputeOrder();
        }

        public abstract void UpdateComputeOrder();

        public abstract void Run();
    }
}
