/*
 * Red timeline track that holds TM_CharAttackEventClip clips and creates a
 * TM_CharAttackEventMixerBehaviour with one input per clip.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(1,0,0)]
[TrackClipType(typeof(TM_CharAttackEventClip))]
public class TM_CharAttackEventTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        return ScriptPlayable<TM_CharAttackEventMixerBehaviour>.Create(graph, inputCount);
    }
}
