/*
 * Defines a Timeline track, bound to an ActionTimeline, whose clips only write log output.
 * ActionStateClip creates an ActionStateBehaviour playable from its serialized template. While the
 * clip plays, the behaviour logs every frame. When it pauses, it logs where playback stopped and
 * then zeroes the playable's lead time.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace Bounce.ActionTracks
{
    [Serializable]
    public class ActionStateBehaviour : PlayableBehaviour
    {
        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            // The as-cast gives null when the track has no binding or the binding is not an
            // ActionTimeline, so logging is skipped.
            if ((playerData as ActionTimeline) == null)
                return;
        
            Debug.Log("HOLD!");
        }
        
        public override void OnBehaviourPause(Playable playable, FrameData info)
        {
            double playableTime = playable.GetTime();
        
            // Sorts the pause point: at time 1.5 in a 2-second clip it logs mid, at exactly 0 it
            // logs before, and at 2 or more it logs after.
            if (playable.GetDuration() > playableTime && playableTime > 0)
            {
                Debug.Log("StoppedMid : " + playableTime);
            }
            else if(playableTime == 0)
            {
                Debug.Log("Before : " + playableTime);
            }
            else
            {
                Debug.Log("After : " + playableTime);
            }

            Debug.Log(playable.GetLeadTime());
            playable.SetLeadTime(0);
        }
    }

    [Serializable]
    public class ActionStateClip: PlayableAsset, ITimelineClipAsset
    {
        public ClipCaps clipCaps => ClipCaps.None;
        [SerializeField] private ActionStateBehaviour template = new ActionStateBehaviour();

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return ScriptPlayable<ActionStateBehaviour>.Create(graph, template);
        }
    }

    [TrackBindingType(typeof(ActionTimeline))]
    [TrackClipType(typeof(ActionStateClip))]
    [TrackColor(0.3f, 0.4f, 0.6f)]
    public class ActionStateTrack : TrackAsset
    {
    }
}
