using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class ControlTransitionClip : PlayableAsset, ITimelineClipAsset
{
    [SerializeField] private ControlTransitionBehaviour template = new ControlTransitionBehaviour();

    public ClipCaps clipCaps => ClipCaps.None;

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        // Each clip gets its own copy of the template, so edits to one clip's playable stay
        // separate.
        return ScriptPlayable<ControlTransitionBehaviour>.Create(graph, template);
    }
}
