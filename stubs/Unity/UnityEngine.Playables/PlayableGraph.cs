// Stand-in for PlayableGraph (engine core): a graph of playables, plain; knows the object that resolves its bindings (the director that made it).
namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
        internal Object m_Resolver;

        internal PlayableGraph(Object resolver) => m_Resolver = resolver;

        public Object GetResolver() => m_Resolver;
    }
}
