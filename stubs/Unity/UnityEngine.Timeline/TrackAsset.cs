// Stand-in for TrackAsset (Timeline package): a track of a timeline, plain; keeps its clips, and its playable is the mixer CreateTrackMixer makes with an input per clip.
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] private List<TimelineClip> m_Clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() => m_Clips;

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => CreateTrackMixer(graph, owner, m_Clips.Count);
    }
}
