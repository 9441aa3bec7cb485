// Stand-in for TimelineAsset (Timeline package): a timeline; keeps its tracks (none in a blank asset), lasts until its last clip ends, and its playable has each track's mixer as an input (weight 1).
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

        /// <summary>A timeline is played by its director: each track's mixer, which knows its track (the key of its binding), is an input.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            Playable root = Playable.Create(graph, m_Tracks.Count);
            for (int i = 0; i < m_Tracks.Count; i++)
            {
                Playable mixer = m_Tracks[i].CreatePlayable(graph, owner);
                if (mixer.m_Node == null) continue;
                mixer.m_Node.m_Track = m_Tracks[i];
                graph.Connect(mixer, 0, root, i);
                root.SetInputWeight(i, 1f);
            }
            return root;
        }
    }
}
