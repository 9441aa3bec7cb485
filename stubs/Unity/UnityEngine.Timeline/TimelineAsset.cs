// Stand-in for TimelineAsset (Timeline package): a timeline, plain; keeps its tracks (none in a blank asset) and lasts until its last clip ends.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        public enum MediaType
        {
            Animation,
            Audio,
            Texture,
            Video,
            Script,
            Hybrid,
            Group
        }

        [SerializeField] private List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public IEnumerable<TrackAsset> GetOutputTracks() => m_Tracks;

        public override double duration
        {
            get
            {
                double end = 0d;
                foreach (TrackAsset track in m_Tracks)
                    foreach (TimelineClip clip in track.GetClips())
                        end = System.Math.Max(end, clip.start + clip.duration);
                return end;
            }
        }

        /// <summary>A timeline is played by its director; it makes a plain playable.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph, m_Tracks.Count);
    }
}
