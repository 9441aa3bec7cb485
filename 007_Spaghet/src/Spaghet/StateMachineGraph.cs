/*
 * An empty BaseGraph subclass that gives state-machine graphs their own type.
 */
using GraphProcessor;

namespace Spaghet
{
    public class StateMachineGraph : BaseGraph
    {
    }
}
