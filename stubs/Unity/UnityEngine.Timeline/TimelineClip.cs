// Stand-in for TimelineClip (Timeline package): a clip on a track, plain; keeps its times and asset.

namespace UnityEngine.Timeline
{
    public class TimelineClip
    {
    }
}
