/*
 * An empty type that serves as the value and display type of transition ports.
 */
namespace Spaghet
{
    public class StateTransition
    {
    }
}
