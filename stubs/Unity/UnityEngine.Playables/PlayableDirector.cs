// Stand-in for PlayableDirector (engine core): plays a timeline, plain; keeps its asset, time and state, plays nothing by itself.
using UnityEngine;

namespace UnityEngine.Playables
{
    public class PlayableDirector : Behaviour
    {
    }
}
