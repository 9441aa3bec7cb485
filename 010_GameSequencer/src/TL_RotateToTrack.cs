/*
 * Timeline track that holds TL_RotateToClip clips and mixes them through a
 * TL_RotateToMixerBehaviour with one input per clip.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackClipType(typeof(TL_RotateToClip))]
[TrackColor(0.02984428f, 0.3445344f, 0.6764706f)]
public class TL_RotateToTrack : TrackAsset
{

    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        return ScriptPlayable<TL_RotateToMixerBehaviour>.Create(graph, inputCount);
    }
}
