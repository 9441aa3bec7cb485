/*
 * Clip asset for the rotate-to track, with no clip capabilities. CreatePlayable copies template
 * into a new playable. It then sets the copy's Target to the Rotator of the CreatureBoardAsset
 * found on the owner or its ancestors, and the copy's Creature to the Creature found the same way.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class TL_RotateToClip : PlayableAsset, ITimelineClipAsset
{
    public Transform Target;
    public Creature Creature;

    public ClipCaps clipCaps
    {
        get { return ClipCaps.None; }
    }

    public TL_RotateToBehaviour template = new TL_RotateToBehaviour();
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<TL_RotateToBehaviour>.Create(graph, template);
        var clone = playable.GetBehaviour();

        clone.Target = owner.GetComponentInParent<CreatureBoardAsset>().Rotator;
        clone.Creature = owner.GetComponentInParent<Creature>();

        return playable;
    }
}
