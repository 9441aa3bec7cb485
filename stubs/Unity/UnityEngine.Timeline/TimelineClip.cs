// Stand-in for TimelineClip (Timeline package): a clip on a track, plain; keeps its start and duration.
using System;

namespace UnityEngine.Timeline
{
    [Serializable]
    public class TimelineClip
    {
        public double start { get; set; }
        public double duration { get; set; }
    }
}
