using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(0.3f, 0.4f, 0.6f)]
[TrackBindingType(typeof(ControlTransition))]
[TrackClipType(typeof(ControlTransitionClip))]
public class ControlTransitionTrack : TrackAsset
{
    /// <summary>
    /// Binds to a ControlTransition component and blends its ControlTransitionClips.
    /// </summary>
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        return ScriptPlayable<ControlTransitionMixerBehaviour>.Create(graph, inputCount);
    }
}
