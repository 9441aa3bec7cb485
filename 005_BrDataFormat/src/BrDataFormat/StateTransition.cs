/*
 * Empty marker type used as the value type of the state graph ports.
 */
namespace BrDataFormat
{
	public class StateTransition
	{ }
}
