using GraphProcessor;

namespace Spaghet
{
  public abstract class RealtimeNodeView : BaseNodeView
  {
    /// <summary>
    /// Null when the view has no owner or its graph is not a RealtimeGraph; derived views
    /// dereference it without checking.
    /// </summary>
    protected RealtimeGraphContext _context => (owner?.graph as RealtimeGraph)?.Context;
  }
}
