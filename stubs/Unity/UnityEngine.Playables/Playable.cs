// Stand-in for Playable (engine core): a handle to a node of a playable graph, plain.

namespace UnityEngine.Playables
{
    public struct Playable
    {
    }
}
