// Stand-in for TimelineAsset (Timeline package): a timeline, plain; keeps its tracks.
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
    }
}
