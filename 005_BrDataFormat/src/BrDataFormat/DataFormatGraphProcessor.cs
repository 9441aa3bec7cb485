/*
 * Processor bound to a DataFormatGraph; updating the compute order just calls Run, whose empty
 * body computes nothing.
 */
using GraphProcessor;

namespace BrDataFormat
{
	public class DataFormatGraphProcessor : BaseGraphProcessor
	{
		public DataFormatGraphProcessor(DataFormatGraph graph) : base(graph)
		{ }

		public override void	UpdateComputeOrder() => Run();

		public override void Run()
		{
		}
	}
}
