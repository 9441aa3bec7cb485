// Stand-in for TimelineClip (Timeline package): a clip on a track, plain; keeps its start, duration, asset and name.
using System;

namespace UnityEngine.Timeline
{
    [Serializable]
    public class TimelineClip
    {
        public double start { get; set; }
        public double duration { get; set; }
        public double end => start + duration;
        public Object asset { get; set; }
        public string displayName { get; set; }
    }
}
