using System;
using GraphProcessor;
using UnityEngine.UIElements;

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

  static class NodeViewEdgeEvents
  {
    /// <summary>
    /// Hands each edge connected to or disconnected from the view's node to onChange while the view
    /// is shown; a view taken off its panel lets go of the node and takes it again when shown again.
    /// </summary>
    public static void FollowEdgeChanges(this BaseNodeView view, Action<SerializableEdge> onChange)
    {
      void Unsubscribe()
      {
        view.nodeTarget.onAfterEdgeConnected -= onChange;
        view.nodeTarget.onAfterEdgeDisconnected -= onChange;
      }
      // Unsubscribing first keeps one subscription when the view is attached after this call.
      void Subscribe()
      {
        Unsubscribe();
        view.nodeTarget.onAfterEdgeConnected += onChange;
        view.nodeTarget.onAfterEdgeDisconnected += onChange;
      }
      Subscribe();
      view.RegisterCallback<DetachFromPanelEvent>(e => Unsubscribe());
      view.RegisterCallback<AttachToPanelEvent>(e => Subscribe());
    }
  }
}
