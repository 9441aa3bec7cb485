/*
 * Clip asset for the attack-event track, with no clip capabilities. CreatePlayable copies template
 * into a new playable and gives the copy the Creature found on the owner or its ancestors.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class TM_CharAttackEventClip : PlayableAsset, ITimelineClipAsset
{
    public ClipCaps clipCaps
    {
        get { return ClipCaps.None; }
    }

    public TM_CharAttackEventBehaviour template = new TM_CharAttackEventBehaviour();
    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<TM_CharAttackEventBehaviour>.Create(graph, template);
        var clone = playable.GetBehaviour();

        clone.Creature = owner.GetComponentInParent<Creature>();

        return playable;
    }
}
