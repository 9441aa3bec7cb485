// Stand-in for TrackAsset (Timeline package): a track of a timeline; keeps its clips, and its playable is the mixer CreateTrackMixer makes, with each clip's playable connected as an input (its start and duration those of the clip).
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public abstract class TrackAsset : PlayableAsset
    {
        [SerializeField] private List<TimelineClip> m_Clips = new List<TimelineClip>();

        public IEnumerable<TimelineClip> GetClips() => m_Clips;

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            Playable mixer = CreateTrackMixer(graph, owner, m_Clips.Count);
            for (int i = 0; i < m_Clips.Count; i++)
            {
                if (!(m_Clips[i].asset is PlayableAsset asset)) continue;
                Playable clip = asset.CreatePlayable(graph, owner);
                if (clip.m_Node == null) continue;
                clip.m_Node.m_Start = m_Clips[i].start;
                clip.m_Node.m_Duration = m_Clips[i].duration;
                graph.Connect(clip, 0, mixer, i);
            }
            return mixer;
        }
    }
}
