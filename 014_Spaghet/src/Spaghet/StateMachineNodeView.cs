/*
 * Empty abstract base view that state-machine node views derive from.
 */
using GraphProcessor;

namespace Spaghet
{
  public abstract class StateMachineNodeView : BaseNodeView { }
}
