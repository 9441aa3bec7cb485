// Stand-in for PlayableBehaviour (engine core): the script of a playable; its callbacks are called by whoever runs the graph.

namespace UnityEngine.Playables
{
    public class PlayableBehaviour
    {
    }
}
