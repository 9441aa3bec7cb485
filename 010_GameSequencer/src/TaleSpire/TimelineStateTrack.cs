/*
 * Defines a timeline track that holds TimelineStateClip assets and mixes them with a
 * TimelineStateMixer. Building the mixer also labels each clip and copies its timing onto the clip
 * asset.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace TaleSpire
{
    [TrackColor(0.7366781f, 0.3261246f, 0.8529412f)]
    [TrackClipType(typeof(TimelineStateClip))]
    public class TimelineStateTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var mixer     = ScriptPlayable<TimelineStateMixer>.Create(graph, inputCount);
            
            foreach (var playableAsset in GetClips())
            {
                var clip = (TimelineStateClip) playableAsset.asset;
                playableAsset.displayName = clip.behaviour.ToString() + " | " + clip.stateName;
                // CreatePlayable passes these times to each TimelineStateBehaviour, whose
                // MoveToClipStart and MoveToClipEnd seek the director to them.
                clip.startTime            = playableAsset.start;
                clip.endTime              = playableAsset.end;
            }
            
            return mixer;
        }
    }
}
