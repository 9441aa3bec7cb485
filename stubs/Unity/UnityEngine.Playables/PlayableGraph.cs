// Stand-in for PlayableGraph (engine core): a graph of playables, plain.

namespace UnityEngine.Playables
{
    public struct PlayableGraph
    {
    }
}
