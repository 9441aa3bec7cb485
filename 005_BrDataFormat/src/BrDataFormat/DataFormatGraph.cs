/*
 * Empty subclass of the GraphProcessor base graph, adding no members.
 */
using GraphProcessor;

namespace BrDataFormat
{
	public class DataFormatGraph : BaseGraph
	{ }
}
