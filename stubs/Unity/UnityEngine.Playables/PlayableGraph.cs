// Stand-in for PlayableGraph (engine core): a graph of playables; knows the object that resolves its bindings (the director that made it) and connects a playable's output to another's input.
namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        internal Object m_Resolver;

        internal PlayableGraph(Object resolver) => m_Resolver = resolver;

        public Object GetResolver() => m_Resolver;

        /// <summary>The source becomes the destination's input at that port (weight 0 until set); false for a port the destination lacks or one already connected.</summary>
        public bool Connect(Playable source, int sourceOutputPort, Playable destination, int destinationInputPort)
        {
            if (source.m_Node == null || destination.m_Node == null || destinationInputPort < 0
                || destinationInputPort >= destination.m_Node.m_Inputs.Count || destination.m_Node.m_Inputs[destinationInputPort] != null)
                return false;
            destination.m_Node.m_Inputs[destinationInputPort] = source.m_Node;
            return true;
        }
    }
}
